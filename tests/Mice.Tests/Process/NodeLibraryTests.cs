using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Linq;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Processes
{
	public class NodeLibraryTests
	{
		[Fact]
		public void EveryNodeInTheMenuCanBePlacedDrawnUndoneAndReopened()
		{
			var names = XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MenuDefinition.xml")).Descendants("Button").Select(e => e.Attributes().First().Value);
			var failed = new System.Collections.Generic.List<string>();
			using (var c = new Canvas())
			{
				foreach (string name in names)
				{
					var node = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[name]);
					// Machine-learning nodes belong on the learning tab, which is the only one taking them.
					if (node.NodeType == Node.NodeTypes.MachineLearning) continue;
					c.Control.SetProcess(new MiceProcess(), false);
					try
					{
						c.Control.Add(node);
						c.Control.GetProcessScreenshot().Dispose();
						c.Control.Undo();
						c.Control.Redo();
						var reopened = MiceProcess.Load(c.Process.GenerateXML());
						if (reopened.LoadError || reopened.Nodes.Single().GetType() != node.GetType()) failed.Add(name);
					}
					catch (Exception e) { failed.Add(name + ": " + e.Message); }
				}
			}
			Assert.Empty(failed);
		}

		// A model taking a 3×4 picture with two channels and giving their voxel-wise maximum.
		const string MaxModel = "CAcSADp2CjMKA2ltZxIDb3V0IglSZWR1Y2VNYXgqCwoEYXhlc0ADoAEHKg8KCGtlZXBkaW1zGAGgAQISAWdaHQoDaW1nEhYKFAgBEhAKAggBCgIIBAoCCAMKAggCYh0KA291dBIWChQIARIQCgIIAQoCCAQKAggDCgIIAUIECgAQDQ==";

		[Fact]
		public void OnnxModelNodeTakesItsPortsFromTheModelChosenInItsSetup()
		{
			string folder = Kit.TempFolder();
			try
			{
				string model = Path.Combine(folder, "max.onnx");
				File.WriteAllBytes(model, Convert.FromBase64String(MaxModel));

				var node = new NodeONNXModel();
				Modals.While(node.InitialSetup, model);
				Assert.Equal(new[] { "Input 1 [3x4]", "Input 2 [3x4]" }, node.Inputs.Keys);
				Assert.Equal(new[] { "Output 1" }, node.Outputs.Keys);

				var process = new MiceProcess();
				process.Nodes.Add(node);
				var reopened = MiceProcess.Load(process.GenerateXML());
				Assert.False(reopened.LoadError);
				Assert.Equal(node.Inputs.Keys, reopened.Nodes.Single().Inputs.Keys);

				var picture = Image4DFloat.CreateEmpty("p", 3, 4, 1, 1, 1, 1, 1, Mice.LinearAlgebra.Vector3.Zero, Mice.LinearAlgebra.Matrix3.Identity);
				var other = picture.CloneEmpty("q");
				for (int i = 0; i < 12; i++) { picture[i] = i; other[i] = 11 - i; }
				Rig.Feed(node, "Input 1 [3x4]", picture);
				Rig.Feed(node, "Input 2 [3x4]", other);
				node.Evaluate();
				var result = node.Outputs["Output 1"].GetValue<Image4DFloat>();
				Assert.Equal(Enumerable.Range(0, 12).Select(i => (float)Math.Max(i, 11 - i)), Enumerable.Range(0, 12).Select(i => result[i]));

				// Without a chosen model the node is not set up.
				var unset = new NodeONNXModel();
				var error = Assert.Throws<Exception>(() => Modals.While(unset.InitialSetup));
				Assert.Contains("No file selected", error.Message);
			}
			finally { Directory.Delete(folder, true); }
		}
	}
}
