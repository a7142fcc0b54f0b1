using System.Drawing;
using System.Linq;
using Mice.Nodes;
using Xunit;

namespace Mice.Tests.Processes
{
	public class RepeaterTests
	{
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
				Kit.Call(c.Control, "AddRepeaterToSpline");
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
	}
}
