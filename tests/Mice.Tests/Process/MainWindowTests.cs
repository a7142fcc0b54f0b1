using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;
using Mice.Controls;
using Mice.Nodes;
using Xunit;

namespace Mice.Tests.Processes
{
	public class MainWindowTests
	{
		static IEnumerable<Control> All(Control c)
		{
			foreach (Control x in c.Controls)
			{
				yield return x;
				foreach (var y in All(x)) yield return y;
			}
		}

		static string TempFile(string ending)
		{
			return Path.Combine(Path.GetTempPath(), "process-" + Guid.NewGuid().ToString("N") + ending);
		}

		[Fact]
		public void NewTabsOpenAndClosingAsksToSaveWhileExitAsksOnceForAll()
		{
			using (var w = new MainWindow())
			{
				Assert.Single(w.Panels);
				w.Click("barButtonItem24");
				var plus = All(w.Form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.ToolTipText == "Add New Process");
				plus.PerformClick();
				Assert.Equal(3, w.Panels.Count);
				Assert.Same(w.Panels.Last(), w.Selected);

				var tab = w.Panels.Last();
				tab.Add(new NodeGenerateDouble());
				Assert.Equal("New Process *", tab.ParentDockPanel.Text);
				var close = w.Field<DockManager>("dockManager").DockController;
				w.Answers.Enqueue("Cancel");
				close.Close(tab.ParentDockPanel);
				Assert.Contains(tab, w.Panels);
				w.Answers.Enqueue("Don't Save");
				close.Close(tab.ParentDockPanel);
				Assert.DoesNotContain(tab, w.Panels);
				Assert.True(tab.IsDisposed);
				Assert.Equal(2, w.Dialogs.Count(d => d.StartsWith("Save?")));

				w.Panels[0].Add(new NodeGenerateDouble());
				w.Panels[1].Add(new NodeGenerateDouble());
				w.Panels[1].CurrentProcess.Name = "Second";
				w.Dialogs.Clear();
				w.Answers.Enqueue("Cancel");
				w.Form.Close();
				Assert.False(w.Form.IsDisposed);
				Assert.Equal(2, w.Panels.Count);
				var asked = w.Dialogs.Single();
				Assert.Contains("'New Process'", asked);
				Assert.Contains("'Second'", asked);
			}
		}

		[Fact]
		public void SaveAsWritesAnIceFileThatReopensAsTheSameProcess()
		{
			string file = TempFile(".ice");
			try
			{
				using (var w = new MainWindow())
				{
					var tab = w.Selected;
					var number = new NodeGenerateDouble { V = 2.5 };
					var show = new NodeDoubleDisplay();
					tab.Add(number);
					tab.Add(show);
					number.DoConnection(number.Outputs["Value"], show.Inputs["In"]);
					tab.Add(new Mice.Notes.Note { Title = "Read me" });
					tab.CurrentProcess.Compress = true;

					w.Answers.Enqueue("YES");
					w.Answers.Enqueue(file);
					w.Click("saveButton");

					Assert.Equal(file, tab.FullFileName);
					Assert.Equal(Path.GetFileName(file), tab.ParentDockPanel.Text);
					Assert.False(tab.Changed);
					Assert.Equal(new byte[] { 31, 139 }, File.ReadAllBytes(file).Take(2));
					var reopened = MiceProcess.Load(file);
					Assert.True(reopened.Compress);
					Assert.Equal(2.5, Assert.IsType<NodeGenerateDouble>(reopened.Nodes[0]).V);
					Assert.Same(reopened.Nodes[0], reopened.Nodes[1].Inputs["In"].ConnectedNodes.Single().Parent);
					Assert.Equal("Read me", reopened.Notes.Single().Title);

					// Saving again goes to the same file without asking.
					tab.Add(new NodeGenerateDouble());
					w.Dialogs.Clear();
					w.Click("saveButton");
					Assert.Empty(w.Dialogs);
					Assert.Equal(3, MiceProcess.Load(file).Nodes.Count);
				}
			}
			finally { File.Delete(file); }
		}

		[Fact]
		public void SaveIsRefusedForGroupTabsAndWhenTheWarningIsDeclined()
		{
			using (var w = new MainWindow())
			{
				var tab = w.Selected;
				tab.Add(new NodeGenerateDouble());
				w.Answers.Enqueue("NO");
				w.Click("saveButton");
				Assert.StartsWith("WARNING!", w.Dialogs.Single());
				Assert.Equal("", tab.FullFileName);
				Assert.True(tab.Changed);

				var input = new NodeIORepeater(typeof(double)) { Desc = "in" };
				var output = new NodeIORepeater(typeof(double)) { Desc = "out" };
				input.DoConnection(input.Outputs["Out"], output.Inputs["In"]);
				var group = MiceProcess.CreateGroup(new List<Node> { input, output });
				tab.Add(group);
				tab.SelectedNode = group;
				w.Click("barButtonItem73");
				var groupTab = w.Selected;
				Assert.True(groupTab.AttachedToGroup);
				w.Dialogs.Clear();
				w.Answers.Enqueue("OK");
				w.Answers.Enqueue("OK");
				w.Click("saveButton");
				w.Click("barButtonItem4");
				Assert.Equal(2, w.Dialogs.Count(d => d.StartsWith("Group Edit")));
				Assert.Equal("", groupTab.FullFileName);
			}
		}
	}
}
