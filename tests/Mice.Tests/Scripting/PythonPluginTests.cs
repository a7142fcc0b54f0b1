using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Numerics;
using System.Windows.Forms;
using Mice.Forms;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Plugin;
using Mice.Utility.Python;
using Mice.Utility.Settings;
using Xunit;
using static Mice.Tests.Kit;
using static Mice.Utility.Plugin.PluginHelper;

namespace Mice.Tests.Scripting
{
	public class PythonPluginTests : IDisposable
	{
		readonly PythonRig rig = new PythonRig();

		public void Dispose() => rig.Dispose();

		static PluginDefinition Plugin(string script, PluginInputSetting[] inputs, PluginOutputSetting[] outputs, params PluginParameterSetting[] settings)
		{
			return new PluginDefinition()
			{
				Name = "Test Plugin",
				Scripts = new Dictionary<string, string> { { "main.py", script } },
				Inputs = inputs.ToList(),
				Outputs = outputs.ToList(),
				Settings = settings.ToList(),
			};
		}

		static PluginInputSetting In(string name, string variable, PluginIOTypeList type, bool multiple = false)
		{
			return new PluginInputSetting() { Name = name, VariableName = variable, VarType = type, Multiple = multiple };
		}

		static PluginOutputSetting Out(string name, string variable, PluginIOTypeList type)
		{
			return new PluginOutputSetting() { Name = name, VariableName = variable, VarType = type };
		}

		static NodePlugin Scaler(PluginDefinition definition, NodeImageCreate source)
		{
			PluginManager.SavePlugin(definition);
			var node = new NodePlugin();
			node.Setup(definition);
			node.DoConnection(source.Outputs["Out"], node.Inputs["Image"]);
			return node;
		}

		static PluginDefinition Scale(string script)
		{
			return Plugin(script,
				new[] { In("Image", "img", PluginIOTypeList.Image4DFloat) },
				new[] { Out("Out", "out", PluginIOTypeList.Image4DFloat), Out("Sum", "total", PluginIOTypeList.Double), Out("Table", "table", PluginIOTypeList.DataTable) },
				new PluginParameterSetting() { Name = "Factor", VariableName = "factor", VarType = PluginSettingsTypeList.Double, DefaultValue = "2.5" });
		}

		[Fact]
		public void PythonPluginNodeRunsItsScriptOnTheInputs()
		{
			// A .plg brought in by PLUGIN › Import Plugin File(s)…, then read by Refresh Library; its menu entry adds the node.
			PluginDefinition definition = Scale(
				"Outputs.out = Inputs.img * Settings.factor\n" +
				"Outputs.total = float(Inputs.img.sum())\n" +
				"Outputs.table = [['voxels', 'name'], [Inputs.img.size, Inputs.img.name]]\n");
			definition.Save(rig.Folder, "scale.plg");
			Modals.While(PluginManager.ImportPluginsFromDisks, Path.Combine(rig.Folder, "scale.plg"));
			Assert.True(File.Exists(Path.Combine(PluginManager.PluginPath, definition.ID + ".plg")));
			PluginManager.PluginLibrary.Clear();
			PluginManager.LoadLibrary();

			var source = PythonRig.Ramp(new NodeImageCreate() { MatrixX = 4, MatrixY = 3, MatrixZ = 2, MatrixT = 2, DX = 0.5, DT = 3, PosZ = -7 });
			var node = Scaler(PluginManager.PluginLibrary[definition.ID], source);
			node.Evaluate();

			var scaled = node.Outputs["Out"].GetValue<Image4DFloat>();
			Assert.Equal(new[] { 4, 3, 2, 2 }, new[] { scaled.SizeX, scaled.SizeY, scaled.SizeZ, scaled.SizeT });
			for (int i = 0; i < scaled.Count; i++) Assert.Equal(2.5f * i, scaled[i]);
			Assert.Equal(2.5f * (1 + 4 + 12 + 24), scaled[1, 1, 1, 1]);
			Assert.Equal("Ramp", scaled.Name);
			Assert.Equal(0.5, scaled.VoxelSizeX);
			Assert.Equal(-7, scaled.Position[2]);
			Assert.Equal(3, scaled.TimeOffset[1].TotalSeconds);
			Assert.Equal(47 * 48 / 2.0, node.Outputs["Sum"].GetValue<double>());
			var table = node.Outputs["Table"].GetValue<DataCollection>().Data;
			Assert.Equal(new[] { "voxels", "name" }, table.Columns.Cast<System.Data.DataColumn>().Select(c => c.ColumnName));
			Assert.Equal(new object[] { "48", "Ramp" }, table.Rows[0].ItemArray);
			// The work folder is removed after the run.
			Assert.False(Directory.Exists(Path.Combine(PythonManager.WorkDirectory, node.ID.ToString())));
		}

		[Fact]
		public void PluginRunsWithTheInterpreterBesideTheProgramUnlessAnotherIsChosen()
		{
			// "Use external interpreter" off: the interpreter chosen in the settings is not the one that runs.
			PythonSettings.UseExternalInterpreter = false;
			PythonSettings.PythonInterpreter = "/nonexistent/python";
			var definition = Plugin("import sys\nOutputs.out = Inputs.img + 1\nOutputs.exe = sys.executable\n",
				new[] { In("Image", "img", PluginIOTypeList.Image4DFloat) },
				new[] { Out("Out", "out", PluginIOTypeList.Image4DFloat), Out("Interpreter", "exe", PluginIOTypeList.String) });
			var node = Scaler(definition, PythonRig.Ramp(2, 2, 1, 1));

			node.Evaluate();

			Assert.Equal(4, node.Outputs["Out"].GetValue<Image4DFloat>()[3]);
			Assert.Equal(Path.Combine(Path.GetDirectoryName(typeof(PythonManager).Assembly.Location), "External", "Python", "python.exe"),
				node.Outputs["Interpreter"].GetValue<string>());
		}

		[Fact]
		public void EveryPortKindCrossesToPythonAndBack()
		{
			var definition = Plugin(
				"import numpy as np\n" +
				"Outputs.union = np.logical_or.reduce(Inputs.masks)\n" +
				"Outputs.count = len(Inputs.masks)\n" +
				"Outputs.conj = np.conj(Inputs.c)\n" +
				"Outputs.v = Inputs.v * 2\n" +
				"Outputs.flag = not Inputs.flag\n" +
				"Outputs.text = Inputs.text.upper() + ' ' + Inputs.input_paths.masks[1][-11:]\n",
				new[] { In("Masks", "masks", PluginIOTypeList.Image4DBool, true), In("Complex", "c", PluginIOTypeList.Image4DComplex),
					In("Vector", "v", PluginIOTypeList.Image4DVector), In("Flag", "flag", PluginIOTypeList.Bool), In("Text", "text", PluginIOTypeList.String) },
				new[] { Out("Union", "union", PluginIOTypeList.Image4DBool), Out("Count", "count", PluginIOTypeList.Double),
					Out("Conjugate", "conj", PluginIOTypeList.Image4DComplex), Out("Vector", "v", PluginIOTypeList.Image4DVector),
					Out("Flag", "flag", PluginIOTypeList.Bool), Out("Text", "text", PluginIOTypeList.String) });
			PluginManager.SavePlugin(definition);
			var node = new NodePlugin();
			node.Setup(definition);

			Node Create(Image4D.ImageType type, string input)
			{
				var create = new NodeImageCreate() { IType = type, MatrixX = 3, MatrixY = 2, MatrixZ = 2 };
				create.Evaluate();
				node.DoConnection(create.Outputs["Out"], node.Inputs[input]);
				return create;
			}
			for (int m = 0; m < 2; m++)
				Create(Image4D.ImageType.Mask, "Masks").Outputs["Out"].GetValue<Image4DBool>()[m] = true;
			Create(Image4D.ImageType.Complex, "Complex").Outputs["Out"].GetValue<Image4DComplex>()[5] = new Complex(1, 2);
			Create(Image4D.ImageType.Vector, "Vector").Outputs["Out"].GetValue<Image4DVector3>()[7] = new Mice.LinearAlgebra.Vector3(1, 2, 3);
			var flag = new NodeGenerateBool() { V = true };
			flag.Evaluate();
			node.DoConnection(flag.Outputs["Value"], node.Inputs["Flag"]);
			var text = new NodeGenerateString() { V = "it's a \\ \"test\"" };
			text.Evaluate();
			node.DoConnection(text.Outputs["Value"], node.Inputs["Text"]);

			node.Evaluate();

			var union = node.Outputs["Union"].GetValue<Image4DBool>();
			for (int i = 0; i < union.Count; i++) Assert.Equal(i < 2, union[i]);
			Assert.Equal(2, node.Outputs["Count"].GetValue<double>());
			var conjugate = node.Outputs["Conjugate"].GetValue<Image4DComplex>();
			Assert.Equal(new Complex(1, -2), conjugate[5]);
			Assert.Equal(Complex.Zero, conjugate[4]);
			var doubled = node.Outputs["Vector"].GetValue<Image4DVector3>();
			Assert.Equal(new[] { 2.0, 4, 6 }, new[] { doubled[7][0], doubled[7][1], doubled[7][2] });
			Assert.Equal(0, doubled[6][0]);
			Assert.False(node.Outputs["Flag"].GetValue<bool>());
			// Each connection of a multiple input has a numbered folder of its own.
			Assert.Equal("IT'S A \\ \"TEST\" " + Path.Combine("1", "image.mhd"), node.Outputs["Text"].GetValue<string>());

			// Text of more than one line stays one Python literal.
			text.V = "two\r\nlines";
			text.Evaluate();
			node.Evaluate();
			Assert.Equal("TWO\r\nLINES " + Path.Combine("1", "image.mhd"), node.Outputs["Text"].GetValue<string>());
		}

		[Fact]
		public void ScriptFailuresStopTheNodeButLateWarningsOnlyShowInItsLog()
		{
			var source = PythonRig.Ramp(2, 2, 1, 1);

			var failing = Scaler(Scale("x = 1\nraise ValueError('no voxels')\n"), source);
			var error = Assert.ThrowsAny<Exception>(() => failing.Evaluate());
			Assert.Contains("ValueError: no voxels", error.Message);
			// The work folder is cut from the traceback, which names the script alone.
			Assert.Contains("File \"main.py\", line", error.Message);

			var warning = Scaler(Scale("import sys\nsys.stderr.write('careful now')\nOutputs.out = Inputs.img + 1\n"), source);
			warning.Evaluate();
			Assert.Equal(4, warning.Outputs["Out"].GetValue<Image4DFloat>()[3]);
			Assert.Contains("careful now", warning.RuntimeMessage);

			var empty = Scaler(Scale(" \n\n"), source);
			Assert.Equal("Main script 'main.py' is empty.", Assert.ThrowsAny<Exception>(() => empty.Evaluate()).Message);
		}

		[Fact]
		public void SavedProcessFindsItsPluginInTheLibraryAgain()
		{
			PluginDefinition definition = Plugin("Outputs.y = Inputs.x * Settings.factor\n",
				new[] { In("X", "x", PluginIOTypeList.Double) }, new[] { Out("Y", "y", PluginIOTypeList.Double) },
				new PluginParameterSetting() { Name = "Factor", VariableName = "factor", VarType = PluginSettingsTypeList.Double, DefaultValue = "2.5" });
			PluginManager.SavePlugin(definition);
			var number = new NodeGenerateDouble() { V = 3 };
			var node = new NodePlugin();
			node.Setup(definition);
			node.DoConnection(number.Outputs["Value"], node.Inputs["X"]);
			node.Settings.SetFromString("Factor", "4");
			var process = new MiceProcess();
			process.Nodes.Add(number);
			process.Nodes.Add(node);
			string file = Path.Combine(rig.Folder, "process.ice");
			process.Save(file);

			var loaded = MiceProcess.Load(file);
			var plugin = loaded.Nodes.OfType<NodePlugin>().Single();
			Assert.Equal("Test Plugin", plugin.Name);
			Assert.Equal("4", plugin.GetSetting<PythonDouble>("Factor").ToString());
			foreach (Node n in loaded.Nodes) n.Evaluate();
			Assert.Equal(12, plugin.Outputs["Y"].GetValue<double>());

			// Without the plugin in the library the node keeps its place under a name that tells why.
			PluginManager.PluginLibrary.Clear();
			var orphan = MiceProcess.Load(file).Nodes.OfType<NodePlugin>().Single();
			Assert.Equal("Missing Plugin " + definition.ID, orphan.Name);
			Assert.Contains(definition.ID, Assert.ThrowsAny<Exception>(() => orphan.Evaluate()).Message);
		}

		[Fact]
		public void PythonSettingsFromTheFormRunTheDebuggerAndKeepItsEdits()
		{
			string oldFile = PythonSettings.FileName, oldDebugger = PythonSettings.Debugger, oldArguments = PythonSettings.DebuggerArguments;
			bool oldSave = PythonSettings.SaveDebuggerChanges, oldContinue = PythonSettings.ContinueWhenClosed;
			PythonSettings.FileName = Path.Combine(rig.Folder, "pythonsettings.dat");
			try
			{
				// The "debugger" edits the plugin's section of main.py, as a user would in an IDE, and runs it.
				string debugger = "-c \"import sys, runpy; p = sys.argv[1]; s = open(p).read().replace('* Settings', '* 10 * Settings'); " +
					"open(p, 'w').write(s); runpy.run_path(p, run_name='__main__')\"";
				Modals.While(() => new PythonSettingsForm().ShowDialog(), new Action<Form>(form =>
				{
					Control external = Find<Control>(form, "externalCheck");
					external.GetType().GetProperty("Checked").SetValue(external, true);
					Find<Control>(form, "interpreterEdit").Text = PythonRig.Python;
					Find<Control>(form, "debuggerEdit").Text = PythonRig.Python;
					Find<Control>(form, "debuggerArgumentsEdit").Text = debugger;
					Find<Button>(form, "okButton").PerformClick();
				}));
				Assert.Equal(debugger, PythonSettings.DebuggerArguments);
				PythonSettings.Debugger = "";
				PythonSettings.Load();
				Assert.Equal(PythonRig.Python, PythonSettings.Debugger);

				PluginDefinition definition = Scale("Outputs.out = Inputs.img * Settings.factor\n");
				var node = Scaler(definition, PythonRig.Ramp(2, 2, 1, 1));
				node.Settings.SetFromString("Debug", "True");
				node.Evaluate();

				Assert.Equal(75, node.Outputs["Out"].GetValue<Image4DFloat>()[3]);
				PluginManager.LoadLibrary();
				Assert.Equal("Outputs.out = Inputs.img * 10 * Settings.factor", PluginManager.PluginLibrary[definition.ID].Scripts["main.py"]);
			}
			finally
			{
				PythonSettings.FileName = oldFile;
				PythonSettings.Debugger = oldDebugger;
				PythonSettings.DebuggerArguments = oldArguments;
				PythonSettings.SaveDebuggerChanges = oldSave;
				PythonSettings.ContinueWhenClosed = oldContinue;
			}
		}

		[Fact]
		public void OldPythonScriptNodeAsksToBeConverted()
		{
			var node = new NodePythonProcessor() { NumFloatImages = 1, NumFloatImagesOut = 1 };
			Assert.Equal(new[] { "image[0]" }, node.Inputs.Keys);
			Assert.Contains("convert this into a new python plugin", Assert.ThrowsAny<Exception>(() => node.Evaluate()).Message);
		}
	}
}
