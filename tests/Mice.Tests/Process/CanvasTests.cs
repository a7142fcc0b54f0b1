using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using Mice.Nodes;
using Xunit;

namespace Mice.Tests.Processes
{
	public class CanvasTests
	{
		static int Links(MiceProcess p) { return p.Nodes.Sum(n => n.Inputs.Values.Sum(i => i.ConnectedNodes.Count)); }

		[Fact]
		public void DraggingConnectsAndCopyPasteDeleteUndoRedoEditTheProcess()
		{
			using (var c = new Canvas())
			{
				var number = c.Place(new NodeGenerateDouble { V = 2 }, 20, 20);
				var show = c.Place(new NodeDoubleDisplay(), 300, 120);

				c.Drag(number.Outputs["Value"].Center, show.Inputs["In"].Center);
				Assert.Same(number, show.Inputs["In"].ConnectedNodes.Single().Parent);
				Assert.True(c.Control.Changed);

				c.Key(Keys.Control | Keys.Z);
				Assert.Equal(0, Links(c.Process));
				c.Key(Keys.Control | Keys.Y);
				Assert.Equal(1, Links(c.Process));

				// Select the number, copy it and paste it twice where the pointer is.
				var number2 = (NodeGenerateDouble)c.Process.Nodes.First(n => n is NodeGenerateDouble);
				c.Click(Canvas.Middle(number2));
				Assert.Same(number2, c.Control.SelectedNode);
				c.Key(Keys.Control | Keys.C);
				c.Move(new Point(100, 400));
				c.Key(Keys.Control | Keys.V);
				c.Key(Keys.Control | Keys.V);
				var pasted = c.Process.Nodes.OfType<NodeGenerateDouble>().Where(n => n != number2).ToList();
				Assert.Equal(2, pasted.Count);
				Assert.All(pasted, n => Assert.Equal(2, n.V));
				Assert.Equal(new Point(100, 400), pasted[0].BoundingBox.Location);

				c.Key(Keys.Control | Keys.A);
				Assert.Equal(4, c.Control.SelectedNodes.Count);
				c.Key(Keys.Delete);
				Assert.Empty(c.Process.Nodes);

				c.Key(Keys.Control | Keys.Z);
				Assert.Equal(4, c.Process.Nodes.Count);
				Assert.Equal(1, Links(c.Process));
			}
		}

		[Fact]
		public void LinksKeepToTypesAndNoLoopsWhileModifierDragsCloneAndTheBandSelects()
		{
			using (var c = new Canvas())
			{
				var number = c.Place(new NodeGenerateDouble(), 20, 20);
				var add = c.Place(new NodeDoubleAdd(), 250, 20);
				var show = c.Place(new NodeDoubleDisplay(), 450, 20);
				var text = c.Place(new NodeStringDisplay(), 250, 200);

				c.Drag(number.Outputs["Value"].Center, text.Inputs["In"].Center);
				Assert.False(text.Inputs["In"].HasConnectedNodes());

				c.Drag(number.Outputs["Value"].Center, add.Inputs["In"].Center);
				c.Drag(add.Outputs["Value"].Center, show.Inputs["In"].Center);
				c.Drag(show.Outputs["Value"].Center, add.Inputs["In"].Center);
				Assert.Equal(2, Links(c.Process));

				// A double-click on the highlighted link between number and add removes it.
				Point from = number.Outputs["Value"].Center, to = add.Inputs["In"].Center;
				c.Paint();
				c.Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
				Kit.Call(c.Control, "OnDoubleClick", System.EventArgs.Empty);
				Assert.False(number.Outputs["Value"].HasConnectedNodes());
				Assert.True(add.Outputs["Value"].HasConnectedNodes());

				// Ctrl-drag leaves a bare clone; Ctrl+Alt-drag a clone fed like the original.
				c.Click(Canvas.Middle(show));
				c.KeyDown(Keys.Control);
				c.Drag(Canvas.Middle(show), new Point(470, 150));
				c.KeyUp(Keys.Control);
				var bare = (NodeDoubleDisplay)c.Control.SelectedNode;
				Assert.NotSame(show, bare);
				Assert.False(bare.Inputs["In"].HasConnectedNodes());
				c.Click(Canvas.Middle(show));
				c.KeyDown(Keys.Control | Keys.Alt);
				c.Drag(Canvas.Middle(show), new Point(470, 300));
				c.KeyUp(Keys.Control | Keys.Alt);
				var fed = (NodeDoubleDisplay)c.Control.SelectedNode;
				Assert.Same(add, fed.Inputs["In"].ConnectedNodes.Single().Parent);
				Assert.Equal(6, c.Process.Nodes.Count);

				// A band drawn from empty canvas selects the nodes it touches.
				c.Click(new Point(700, 550));
				c.Drag(new Point(5, 5), new Point(300, 60));
				Assert.Equal(new Node[] { number, add }, c.Control.SelectedNodes);
			}
		}

		[Fact]
		public void AlignmentBarLinesUpTheSelectionOnItsFirstNode()
		{
			using (var c = new Canvas())
			{
				var first = c.Place(new NodeGenerateDouble(), 100, 50);
				var second = c.Place(new NodeSimpleGaussian(), 300, 220);
				var third = c.Place(new NodeDoubleDisplay(), 40, 400);
				c.Key(Keys.Control | Keys.A);
				var all = c.Control.SelectedNodes;
				Rectangle anchor = first.BoundingBox;

				c.Control.AlignLeft(all);
				Assert.All(all, n => Assert.Equal(anchor.Left, n.BoundingBox.Left));
				c.Control.AlignRight(all);
				Assert.All(all, n => Assert.Equal(anchor.Right, n.BoundingBox.Right));
				c.Control.AlignVCenter(all);
				// Centres are met to the pixel, rounded down for an odd width.
				Assert.All(all, n => Assert.InRange(anchor.Left + anchor.Width / 2 - (n.BoundingBox.Left + n.BoundingBox.Width / 2), 0, 1));
				c.Control.AlignTop(all);
				Assert.All(all, n => Assert.Equal(anchor.Top, n.BoundingBox.Top));
				c.Control.AlignBottom(all);
				Assert.All(all, n => Assert.Equal(anchor.Bottom, n.BoundingBox.Bottom));
				c.Control.AlignHCenter(all);
				Assert.All(all, n => Assert.InRange(anchor.Top + anchor.Height / 2 - (n.BoundingBox.Top + n.BoundingBox.Height / 2), 0, 1));
				c.Control.StackVertically(all);
				Assert.Equal(first.BoundingBox.Bottom + 4, second.BoundingBox.Top);
				Assert.Equal(second.BoundingBox.Bottom + 4, third.BoundingBox.Top);
				Assert.Equal(first.BoundingBox.Location, anchor.Location);

				// Align Inputs moves a node so its linked input sits level with the middle of its sources.
				c.Drag(first.Outputs["Value"].Center, third.Inputs["In"].Center);
				var other = c.Place(new NodeGenerateDouble(), 100, 300);
				var add = c.Place(new NodeDoubleAdd(), 400, 500);
				c.Drag(first.Outputs["Value"].Center, add.Inputs["In"].Center);
				c.Drag(other.Outputs["Value"].Center, add.Inputs["In"].Center);
				c.Click(Canvas.Middle(third));
				c.Control.AlignInputs();
				Assert.Equal(first.Outputs["Value"].Center.Y, third.Inputs["In"].Center.Y);
				c.Click(Canvas.Middle(add));
				c.Control.AlignInputs();
				Assert.Equal((first.Outputs["Value"].Center.Y + other.Outputs["Value"].Center.Y) / 2, add.Inputs["In"].Center.Y);
				Assert.True(c.Control.Changed);
			}
		}

		[Fact]
		public void NotesAreAddedMovedOrderedAndSavedWithTheProcess()
		{
			using (var c = new Canvas())
			{
				var back = new Mice.Notes.Note { Title = "Back", Text = "first line\nsecond line", NoteColor = Color.FromArgb(200, 40, 10) };
				var front = new Mice.Notes.Note { Title = "Front" };
				c.Control.Add(back);
				c.Control.Add(front);
				c.Paint();

				// The note on top is picked and dragged by its title; Send To Back reorders it.
				c.Drag(new Point(50, 5), new Point(350, 105));
				Assert.Same(front, c.Control.SelectedNote);
				Assert.Equal(new Point(300, 100), front.BoundingBox.Location);
				c.Control.Changed = false;
				c.Control.SendSelectedNoteToBack();
				Assert.Equal(new[] { front, back }, c.Process.Notes);
				Assert.True(c.Control.Changed);
				c.Control.Changed = false;
				c.Control.BringSelectedNoteToFront();
				Assert.True(c.Control.Changed);
				c.Control.SendSelectedNoteToBack();

				string file = Kit.TempFile(".ice");
				try
				{
					c.Control.Save(file);
					var notes = MiceProcess.Load(file).Notes;
					Assert.Equal(new[] { "Front", "Back" }, notes.Select(n => n.Title));
					Assert.Equal("first line\nsecond line", (string)notes[1].Text);
					Assert.Equal(Color.FromArgb(200, 40, 10).ToArgb(), notes[1].NoteColor.ToArgb());
					Assert.Equal(front.BoundingBox, notes[0].BoundingBox);
				}
				finally { System.IO.File.Delete(file); }
			}
		}
	}
}
