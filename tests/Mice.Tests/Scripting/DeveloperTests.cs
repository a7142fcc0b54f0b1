using System;
using System.CodeDom.Compiler;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml;
using Mice.Controls;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.API;
using Mice.Utility.Documentation;
using Xunit;

namespace Mice.Tests.Scripting
{
	public class DeveloperTests : IDisposable
	{
		readonly string folder = Kit.TempFolder();

		public void Dispose() => Directory.Delete(folder, true);

		[Fact]
		public void NodeDescriptionsListEveryNodeWithItsSettings()
		{
			string file = Path.Combine(folder, "nodes.xml");
			TypeDictionary.WriteNodeDescriptions(file);

			var doc = new XmlDocument();
			doc.Load(file);
			var nodes = doc.SelectNodes("/MICE/Nodes/Node").Cast<XmlElement>().ToList();
			Assert.Equal(TypeDictionary.NodeDictionary.Count, nodes.Count);
			XmlElement closing = nodes.Single(n => n.GetAttribute("Type") == typeof(NodeImageClosing).FullName);
			Assert.Equal(new NodeImageClosing().Name, closing.GetAttribute("Title"));
			var radius = (XmlElement)closing.SelectSingleNode("Settings/Setting[@DisplayName='Radius X']");
			Assert.Equal("The radius of the kernel in the X direction, specified in voxels.", radius.GetAttribute("Description"));
			// A bundled plugin node lists the settings its definition declares.
			XmlElement mpPca = nodes.Single(n => n.GetAttribute("Type") == typeof(NodeMpPca).FullName);
			Assert.NotNull(mpPca.SelectSingleNode("Settings/Setting[@Name='Kernel Size']"));
		}

		[Fact]
		public void GeneratedApiBuildsAProcessTheProgramOpens()
		{
			APIGenerator.SaveAPI(folder);

			// An outside program compiles the whole API and writes a process with it.
			File.WriteAllText(Path.Combine(folder, "Client.cs"),
				"using Alsalio.Mice; using Alsalio.Mice.Nodes;\n" +
				"public static class Client { public static void Make(string file) {\n" +
				"  var process = new MiceProcess { Name = \"Sum\" };\n" +
				"  var a = process.Nodes.Add(new NodeGenerateDouble { V = 1.5 }, 10, 20);\n" +
				"  var b = process.Nodes.Add(new NodeGenerateDouble { V = 2 });\n" +
				"  var add = process.Nodes.Add(new NodeDoubleAdd(), 200, 20);\n" +
				"  a.Value.ConnectTo(add.In); b.Value.ConnectTo(add.In);\n" +
				"  process.Nodes.Add(new NodeMpPca { KernelSize = \"3\" });\n" +
				"  process.Save(file);\n} }\n");
			var parameters = new CompilerParameters(new[] { "System.dll", "System.Core.dll", "System.Xml.dll", "System.Xml.Linq.dll" }) { GenerateInMemory = true };
			CompilerResults compiled = new Microsoft.CSharp.CSharpCodeProvider().CompileAssemblyFromFile(parameters, Directory.GetFiles(folder, "*.cs"));
			Assert.Empty(compiled.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
			string file = Path.Combine(folder, "sum.ice");
			compiled.CompiledAssembly.GetType("Client").GetMethod("Make").Invoke(null, new object[] { file });

			MiceProcess process = MiceProcess.Load(file);
			Assert.False(process.LoadError);
			Assert.Equal("Sum", process.Name);
			Assert.Equal(new[] { "NodeGenerateDouble", "NodeGenerateDouble", "NodeDoubleAdd", "NodeMpPca" }, process.Nodes.Select(n => n.GetType().Name));
			Assert.Equal("3", process.Nodes[3].GetSetting<PythonDouble>("Kernel Size").ToString());
			foreach (Node node in process.Nodes.Take(3)) node.Evaluate();
			Assert.Equal(3.5, process.Nodes[2].Outputs["Value"].GetValue<double>());
		}

		[Fact]
		public void DocumentationPagesAreWrittenAndCheckedAgainstTheSources()
		{
			// The documentation tools expect the project somewhere under a GitHub folder.
			string docs = Path.Combine(folder, "GitHub", "docs");
			Directory.CreateDirectory(Path.Combine(docs, "content", "pages"));
			string project = Path.Combine(docs, "project.xml");
			File.WriteAllText(project, "<Project><Content><Pages><Page ID=\"home\">Home</Page></Pages></Content></Project>");

			// DEVELOPER › Documentation › Add nodes to doc project: one page per menu node.
			Modals.While(new DocManager().BuildNodesDocumentation, project);

			var doc = new XmlDocument();
			doc.Load(project);
			Assert.Contains("Values", doc.SelectNodes("/Project/Content/Pages/Menu[@Title='Nodes']/Menu/@Title").Cast<XmlNode>().Select(a => a.Value));
			string closingPage = Directory.GetFiles(Path.Combine(docs, "content", "pages"))
				.Single(p => File.ReadAllText(p).Contains("Class: **NodeImageClosing**"));
			Assert.True(File.Exists(Path.Combine(docs, "content", "images", "nodes", "nodeimageclosing.png")));
			string[] page = File.ReadAllLines(closingPage);
			int radius = Array.FindIndex(page, l => l.StartsWith("#### Radius X "));
			Assert.Equal("The radius of the kernel in the X direction, specified in voxels.", page[radius + 1]);

			// A writer improves a description; Check Node Setting Documentation… carries it into the
			// source, keeping the source's alias of System.ComponentModel.
			page[radius + 1] = "Half the kernel width along X, in voxels.";
			File.WriteAllLines(closingPage, page);
			string sources = Path.Combine(folder, "src");
			Directory.CreateDirectory(sources);
			string source = Path.Combine(sources, "NodeImageClosing.cs");
			File.WriteAllText(source, "\t\t[DC.DisplayName(\"Radius X\"), DC.Category(\"Node\"), DC.Browsable(true), DC.Description(\"The radius of the kernel in the X direction, specified in voxels.\")]\n");
			string report = null;
			Modals.While(new DocManager().CheckNodeDescriptions, docs, sources, new Action<Form>(viewer =>
			{
				report = Kit.Find<Control>(viewer, "memoEdit1").Text;
				viewer.Close();
			}));

			Assert.Contains("[DC.DisplayName(\"Radius X\"), DC.Category(\"Node\"), DC.Browsable(true), DC.Description(\"Half the kernel width along X, in voxels.\")]", File.ReadAllText(source));
			Assert.Contains("Settings description mismatch, Setting: [Radius X]", report);
			// Nodes that are in no menu have no page.
			Assert.Contains("***** Nodes Lacking Documentation *****", report);
			Assert.Contains("\nNodePlugin", report.Replace("\r", ""));
		}

		[Fact]
		public void ConsoleCommandsReportOnTheNodes()
		{
			var console = new ConsoleControl();
			Control input = Kit.Find<Control>(console, "commandEdit");
			Control output = Kit.Find<Control>(console, "console");
			Node added = null;
			console.NodeAddRequested += n => added = n;
			void Type(string command)
			{
				input.Text = command;
				Kit.Call(console, "commandEdit_KeyDown", input, new KeyEventArgs(Keys.Enter));
			}

			Type("node summary");
			Type("Node Add NodeImageCreate");
			Type("node descriptions");
			Type("frobnicate");

			string text = output.Text;
			Assert.Contains("[Node Summary]: Available Nodes: " + TypeDictionary.NodeDictionary.Values.Count(t => !t.IsAbstract), text);
			Assert.Contains("[Node Summary]: Plugin: 1", text);
			Assert.IsType<NodeImageCreate>(added);
			Assert.Contains("[MICE]: Adding node: NodeImageCreate", text);
			Assert.Contains("[Missing Node Description]: 'Mice.Nodes.NodePlugin'", text);
			Assert.Contains("[MICE]: Unknown command: frobnicate", text);
			Assert.Equal(new[] { "node summary", "Node Add NodeImageCreate", "node descriptions", "frobnicate" }, console.CommandHistory);
			Assert.True(input.Enabled);
		}
	}
}
