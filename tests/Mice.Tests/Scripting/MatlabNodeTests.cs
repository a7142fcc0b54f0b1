using System;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Scripting
{
	// The MATLAB node finds MATLAB by its own search, through a Path entry naming MATLAB's bin folder; as the
	// README's start command does, Path names the stand-in's, which hands the scripts on to Octave.
	public class MatlabNodeTests
	{
		public MatlabNodeTests()
		{
			Environment.SetEnvironmentVariable("Path", Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "../../../../../stubs/Matlab/bin")));
		}

		// A node with one image and one number in, and one image, number and text out, running the script (kept as
		// base64, as the node's script editor stores it).
		static NodeMatlabProcessor Node(string script)
		{
			var node = new NodeMatlabProcessor() { NumFloatImages = 1, NumNumbers = 1, NumFloatImagesOut = 1, NumNumbersOut = 1, NumOutText = 1 };
			node.Script = Convert.ToBase64String(Encoding.UTF8.GetBytes(script));
			var source = PythonRig.Ramp(new NodeImageCreate() { MatrixX = 4, MatrixY = 3, MatrixZ = 2, MatrixT = 2, DX = 0.5, DT = 3, PosZ = -7 });
			node.DoConnection(source.Outputs["Out"], node.Inputs["Image(1)"]);
			Rig.Feed(node, "Number(1)", 2.5);
			return node;
		}

		[Fact]
		public void ScriptOutputsComeBackFromMatlab()
		{
			var node = Node(
				"OutImage(1) = Image(1).Clone();\n" +
				"OutImage(1).Matrix = Image(1).Matrix * Number(1);\n" +
				"OutNumber(1) = sum(Image(1).Matrix(:));\n" +
				"OutText(1) = sprintf('%d voxels of %s', numel(Image(1).Matrix), Image(1).Name);\n");
			node.Evaluate();

			var scaled = node.Outputs["OutImage(1)"].GetValue<Image4DFloat>();
			Assert.Equal(new[] { 4, 3, 2, 2 }, new[] { scaled.SizeX, scaled.SizeY, scaled.SizeZ, scaled.SizeT });
			for (int i = 0; i < scaled.Count; i++) Assert.Equal(2.5f * i, scaled[i]);
			Assert.Equal("Ramp", scaled.Name);
			Assert.Equal(0.5, scaled.VoxelSizeX);
			Assert.Equal(-7, scaled.Position[2]);
			Assert.Equal(3, scaled.TimeOffset[1].TotalSeconds);
			Assert.Equal(47 * 48 / 2.0, node.Outputs["OutNumber(1)"].GetValue<double>());
			Assert.Equal("48 voxels of Ramp", node.Outputs["OutText(1)"].GetValue<string>());
		}

		[Fact]
		public async Task ScriptErrorEndsTheRunInAnError()
		{
			var node = Node("x = 1;\ny = no_such_function(x);\n");
			Task run = Task.Run(() => node.Evaluate());
			Assert.True(await Task.WhenAny(run, Task.Delay(TimeSpan.FromSeconds(60))) == run, "the run did not end");
			Exception e = run.Exception.InnerException;
			Assert.Contains("Error on Line: 2 in 'micescript'", e.Message);
			Assert.Contains("no_such_function", e.Message);
		}
	}
}
