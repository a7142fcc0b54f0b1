using System;
using System.Collections.Generic;
using System.Linq;
using Mice.Nodes;
using Mice.Types;
using Mice.Visualization;
using Xunit;
using static Mice.Tests.Rig;

namespace Mice.Tests.Nodes
{
	// Repeaters and groups, choosing an image by a bit, display nodes, colour maps and the regression assert.
	public class FlowTests
	{
		static NodeIORepeater Repeater(Type type, string description) => new NodeIORepeater(type) { Desc = description };

		[Fact]
		public void ImagesFlowThroughRepeatersSelectionDisplayColourMapAndAssert()
		{
			Image4DFloat a = Image(4, 3, 2, 1, (x, y, z, t) => x), b = Image(4, 3, 2, 1, (x, y, z, t) => 10 + y);

			// Repeaters hand the value on (renamed if asked); the bit picks input 1.
			NodeIORepeater inA = Repeater(typeof(Image4DFloat), "A"), inB = Repeater(typeof(Image4DFloat), "B"), bit = Repeater(typeof(bool), "Bit");
			NodeIORepeater chosen = Repeater(typeof(Image4DFloat), "Chosen");
			chosen.SetNewName = true;
			NodeImageSelectTwo select = new NodeImageSelectTwo();
			Link(inA, "Out", select, "0");
			Link(inB, "Out", select, "1");
			Link(bit, "Out", select, "Bit");
			Link(select, "Out", chosen, "In");
			Feed(inA, "In", a);
			Feed(inB, "In", b);
			Feed(bit, "In", true);
			foreach (Node node in new Node[] { inA, inB, bit, select, chosen })
				node.Evaluate();
			Image4DFloat picked = Out<Image4DFloat>(chosen, "Out");
			Assert.Equal("Chosen", picked.Name);
			Assert.Equal(b.GetArray(), picked.GetArray());
			Assert.NotSame(b, Out<Image4DFloat>(select, "Out"));

			// The same nodes grouped: the boundary repeaters become the group's ports.
			List<Node> nodes = new List<Node> { inA, inB, bit, select, chosen };
			Assert.Empty(MiceProcess.CheckGroupCreation(nodes));
			NodeGroup group = MiceProcess.CreateGroup("Pick", "", nodes);
			Assert.Equal(new[] { "A", "B", "Bit" }, group.Inputs.Keys.OrderBy(k => k));
			Assert.Equal(new[] { "Chosen" }, group.Outputs.Keys);
			Assert.Equal(typeof(bool), group.Inputs["Bit"].ValueType);

			// Visualize hands the image and its full-range window on as a node event (the process passes it to the viewports).
			NodeImageVisualize show = new NodeImageVisualize();
			List<NodeEventArgs> events = new List<NodeEventArgs>();
			show.NodeEvent += (sender, e) => events.Add(e);
			Link(chosen, "Out", show, "In");
			show.Evaluate();
			Assert.True(show.RunSingle);
			Assert.Same(picked, events.Single().Parameters[0]);
			VisualizationSettings window = (VisualizationSettings)events.Single().Parameters[1];
			Assert.Equal(10, window.WindowMin);
			Assert.Equal(12, window.WindowMax);
			NodeImageVisualizeRGB rgb = new NodeImageVisualizeRGB() { IM = NodeImageVisualizeRGB.RGBInputMode.Frames };
			rgb.NodeEvent += (sender, e) => events.Add(e);
			Feed(rgb, "Image", Image(2, 2, 1, 3, (x, y, z, t) => t));
			rgb.Evaluate();
			Assert.Equal(new float[] { 2, 2, 2, 2 }, ((Image4DFloat)events[1].Parameters[2]).GetArray());

			// A colour map over the image's range: Jet runs from blue at the minimum to red at the maximum.
			NodeImageColorMap colours = new NodeImageColorMap();
			Link(chosen, "Out", colours, "Image");
			colours.Evaluate();
			Image4DFloat red = Out<Image4DFloat>(colours, "R"), blue = Out<Image4DFloat>(colours, "B");
			Assert.True(blue[0, 0, 0] > 100 && red[0, 0, 0] < 1);
			Assert.True(red[0, 2, 0] > 100 && blue[0, 2, 0] < 1);

			// The assert learns the checksums once and then holds the image to them.
			NodeAssertImage4DFloat assert = new NodeAssertImage4DFloat() { Learn = true };
			Link(chosen, "Out", assert, "Image");
			assert.Evaluate();
			Assert.False(assert.Learn);
			assert.Evaluate();
			picked[5] += 1;
			Assert.Equal("Assert failed. Image OK: False, Geometry OK: True", Assert.Throws<Exception>(() => assert.Evaluate()).Message);
			picked[5] -= 1;
			picked.SetVoxelSize(1, 1, 3);
			Assert.Equal("Assert failed. Image OK: True, Geometry OK: False", Assert.Throws<Exception>(() => assert.Evaluate()).Message);
		}

		[Fact]
		public void GroupsNeedNamedBoundariesSurviveSavingAndReportInnerErrors()
		{
			NodeIORepeater inA = Repeater(typeof(Image4DFloat), ""), outB = Repeater(typeof(Image4DFloat), "Out");
			NodeImageSelectFour select = new NodeImageSelectFour();
			NodeIORepeater bit0 = Repeater(typeof(bool), "b0"), bit1 = Repeater(typeof(bool), "b1");
			foreach (string input in new[] { "0", "1", "2", "3" })
				Link(inA, "Out", select, input);
			Link(bit0, "Out", select, "Bit 0");
			Link(bit1, "Out", select, "Bit 1");
			Link(select, "Out", outB, "In");
			List<Node> nodes = new List<Node> { inA, select, bit0, bit1, outB };
			Assert.Contains("One or more input repeaters have no description.", MiceProcess.CheckGroupCreation(nodes));
			Assert.Null(MiceProcess.CreateGroup(nodes));
			inA.Desc = "In";
			Assert.Contains("There are no output repeaters.", MiceProcess.CheckGroupCreation(new List<Node> { inA, select }));
			NodeGroup group = MiceProcess.CreateGroup("Pick", "", nodes);

			// Saved and loaded with its process (as a copy is made), the group keeps its ports; an unknown node type loads as a placeholder.
			MiceProcess process = new MiceProcess();
			process.Nodes.Add(group);
			MiceProcess copy = (MiceProcess)process.Clone();
			NodeGroup loaded = (NodeGroup)copy.Nodes.Single();
			Assert.Equal(new[] { "In", "b0", "b1" }, loaded.Inputs.Keys.OrderBy(k => k, StringComparer.Ordinal));
			Assert.Equal(5, loaded.GroupProcess.Nodes.Count);
			System.Xml.XmlDocument xml = process.GenerateXML();
			xml.SelectSingleNode("//Nodes/*[1]").Attributes["T"].Value = "NodeFromAnotherVersion";
			MiceProcess withUnknown = MiceProcess.Load(xml);
			Assert.True(withUnknown.LoadError && withUnknown.HasDummy());
			Assert.True(withUnknown.Nodes.Single().LoadError);

			// The group runs its inner nodes as a process (behind the licence here) and reports their errors.
			Feed(group, "In", Image(2, 2, 1, 1, (x, y, z, t) => 1));
			Feed(group, "b0", true);
			Feed(group, "b1", true);
			Exception error = Assert.Throws<Exception>(() => group.Evaluate());
			Assert.Equal("Error when executing group process.", error.Message);
			Assert.Contains("license is missing", error.Data[0].ToString());

			// Select four reads two bits; the display nodes refuse an inverted window and RGB from fewer than three frames.
			Image4DFloat[] images = Enumerable.Range(0, 4).Select(k => Image(2, 2, 1, 1, (x, y, z, t) => k)).ToArray();
			NodeImageSelectFour four = new NodeImageSelectFour();
			for (int k = 0; k < 4; k++)
				Feed(four, k.ToString(), images[k]);
			Feed(four, "Bit 0", false);
			Feed(four, "Bit 1", true);
			four.Evaluate();
			Assert.Equal(2, Out<Image4DFloat>(four, "Out")[1, 1]);
			NodeImageVisualize show = new NodeImageVisualize() { FRWin = false };
			show.VSettings.WindowMin = 5;
			show.VSettings.WindowMax = 1;
			Feed(show, "In", images[0]);
			Assert.Contains("minimum window level is higher", Assert.Throws<Exception>(() => show.Evaluate()).Message);
			NodeImageVisualizeRGB rgb = new NodeImageVisualizeRGB() { IM = NodeImageVisualizeRGB.RGBInputMode.Frames };
			Feed(rgb, "Image", Image(2, 2, 1, 2, (x, y, z, t) => 0));
			Assert.Contains("3 frames are needed", Assert.Throws<Exception>(() => rgb.Evaluate()).Message);
		}
	}
}
