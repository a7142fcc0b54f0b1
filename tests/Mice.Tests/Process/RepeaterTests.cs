using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using Mice.Controls;
using Mice.Nodes;
using Mice.Types;
using Xunit;

namespace Mice.Tests.Processes
{
	public class RepeaterTests
	{
		// A link made or undone as the canvas does it.
		static void Link(NodeIO output, NodeIO input) { output.Parent.DoConnection(output, input); }

		[Fact]
		public void RepeatersSplicedIntoLinksPassTheValueOnAndKeepTheirTypeWhenSaved()
		{
			using (var c = new Canvas())
			{
				var number = c.Place(new NodeGenerateDouble { V = 2.5 }, 20, 20);
				var add = c.Place(new NodeDoubleAdd(), 250, 20);
				var show = c.Place(new NodeDoubleDisplay(), 450, 120);
				c.Drag(number.Outputs["Value"].Center, add.Inputs["In"].Center);
				c.Drag(add.Outputs["Value"].Center, show.Inputs["In"].Center);

				// TOOLS › Repeaters › Add Repeaters For Connected Outputs, on the number.
				c.Click(Canvas.Middle(number));
				c.Control.AddRepeatersFor(c.Control.SelectedNode, true);
				var named = c.Process.Nodes.OfType<NodeIORepeater>().Single();
				Assert.Equal("Value", named.Desc);
				Assert.Same(named, add.Inputs["In"].ConnectedNodes.Single().Parent);

				// Alt-click on the link from add to show inserts another repeater there.
				c.Paint();
				Point from = add.Outputs["Value"].Center, to = show.Inputs["In"].Center;
				c.Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
				typeof(MiceProcessControl).GetMethod("AddRepeaterToSpline", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(c.Control, null);
				var spliced = (NodeIORepeater)show.Inputs["In"].ConnectedNodes.Single().Parent;
				Assert.Same(add, spliced.Inputs["In"].ConnectedNodes.Single().Parent);

				foreach (Node n in new Node[] { number, named, add, spliced, show })
					n.Evaluate();
				Assert.Equal(2.5, show.Outputs["Value"].GetValue<double>());

				var reopened = MiceProcess.Load(c.Process.GenerateXML());
				Assert.False(reopened.LoadError);
				var repeaters = reopened.Nodes.OfType<NodeIORepeater>().ToList();
				Assert.Equal(2, repeaters.Count);
				Assert.All(repeaters, r => Assert.Equal(typeof(double), r.IOType));
				Assert.Contains(repeaters, r => r.Desc == "Value");
			}
		}

		[Fact]
		public void GroupsNeedDescribedRepeatersOnTheirBorderWhichBecomeTheirPorts()
		{
			var source = new NodeIORepeater(typeof(Image4DFloat));
			var input = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "image" };
			var smooth = new NodeSimpleGaussian();
			var output = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "smoothed" };
			var sink = new NodeSimpleGaussian();
			Link(source.Outputs["Out"], input.Inputs["In"]);
			Link(input.Outputs["Out"], smooth.Inputs["Image"]);
			Link(smooth.Outputs["Output"], output.Inputs["In"]);
			Link(output.Outputs["Out"], sink.Inputs["Image"]);

			Assert.Equal(new[] { "There are no nodes to create a group from." }, MiceProcess.CheckGroupCreation(new List<Node>()));
			Assert.Contains("Normal nodes inside a group can't be connected to nodes outside the group.", MiceProcess.CheckGroupCreation(new List<Node> { smooth, output }));
			Assert.Contains("One or more normal nodes in the selection are not connected to anything.", MiceProcess.CheckGroupCreation(new List<Node> { input, new NodeSimpleGaussian(), smooth, output }));
			output.Desc = " ";
			Assert.Contains("One or more output repeaters have no description.", MiceProcess.CheckGroupCreation(new List<Node> { input, smooth, output }));
			output.Desc = "image";
			Assert.Empty(MiceProcess.CheckGroupCreation(new List<Node> { input, smooth, output }));
			var second = new NodeIORepeater(typeof(Image4DFloat)) { Desc = "smoothed" };
			Link(smooth.Outputs["Output"], second.Inputs["In"]);
			output.Desc = "smoothed";
			Assert.Contains("Duplicate output repeater name: smoothed", MiceProcess.CheckGroupCreation(new List<Node> { input, smooth, output, second }));
			Link(smooth.Outputs["Output"], second.Inputs["In"]);

			var group = MiceProcess.CreateGroup("Smooth", "Smooths its input.", new List<Node> { input, smooth, output });
			Assert.Equal(new[] { "image" }, group.Inputs.Keys);
			Assert.Equal(new[] { "smoothed" }, group.Outputs.Keys);

			var process = new MiceProcess();
			process.Nodes.Add(group);
			var reopened = (NodeGroup)MiceProcess.Load(process.GenerateXML()).Nodes.Single();
			Assert.Equal("Smooth", reopened.GroupName);
			Assert.Equal(new[] { "image" }, reopened.Inputs.Keys);
			Assert.Equal(new[] { "NodeIORepeater", "NodeSimpleGaussian", "NodeIORepeater" }, reopened.GroupProcess.Nodes.Select(n => n.GetType().Name));
			Assert.Equal(2, reopened.GroupProcess.Nodes.Sum(n => n.Inputs.Values.Sum(i => i.ConnectedNodes.Count)));
		}
	}
}
