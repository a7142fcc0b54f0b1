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
		/// <summary>Posts awaited work to the test's thread; Mono's own context posts to the thread that made the first control.</summary>
		sealed class ThisThread : System.Threading.SynchronizationContext
		{
			readonly Control control;
			public ThisThread(Control control) { this.control = control; }
			public override void Post(System.Threading.SendOrPostCallback d, object state) { control.BeginInvoke(d, new[] { state }); }
		}

		/// <summary>Puts a group on the tab and opens it with GROUP › Edit Group; returns the tab that shows.</summary>
		static MiceProcessControl EditGroup(MainWindow w, MiceProcessControl tab)
		{
			var input = new NodeIORepeater(typeof(double)) { Desc = "in" };
			var output = new NodeIORepeater(typeof(double)) { Desc = "out" };
			input.DoConnection(input.Outputs["Out"], output.Inputs["In"]);
			var group = MiceProcess.CreateGroup(new List<Node> { input, output });
			tab.Add(group);
			tab.SelectedNode = group;
			w.Click("barButtonItem73");
			return w.Selected;
		}

		[Fact]
		public void NewTabsOpenAndClosingAsksToSaveWhileExitAsksOnceForAll()
		{
			using (var w = new MainWindow())
			{
				Assert.Single(w.Panels);
				w.Click("barButtonItem24");
				Assert.Equal(2, w.Panels.Count);
				var plus = Kit.All(w.Form).OfType<ToolStrip>().SelectMany(s => s.Items.Cast<ToolStripItem>()).Single(i => i.ToolTipText == "Add New Process");
				plus.PerformClick();
				Assert.Equal(3, w.Panels.Count);
				Assert.Same(w.Panels.Last(), w.Selected);

				// The tab holds a group whose own tab is open; it closes along with it.
				var tab = w.Panels.Last();
				var groupTab = EditGroup(w, tab);
				Assert.Equal("New Process *", tab.ParentDockPanel.Text);
				var close = w.Field<DockManager>("dockManager").DockController;
				w.Answers.Enqueue("Cancel");
				close.Close(tab.ParentDockPanel);
				Assert.Contains(tab, w.Panels);
				Assert.Equal(4, w.Panels.Count);
				w.Answers.Enqueue("Don't Save");
				close.Close(tab.ParentDockPanel);
				Assert.DoesNotContain(tab, w.Panels);
				Assert.DoesNotContain(groupTab, w.Panels);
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
			string folder = Kit.TempFolder(), file = Path.Combine(folder, "saved.ice");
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
			finally { Directory.Delete(folder, true); }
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

				var groupTab = EditGroup(w, tab);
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

		[Fact]
		public void ProcessScreenshotIsPutOnTheClipboard()
		{
			using (var w = new MainWindow())
			{
				var node = new NodeSimpleGaussian();
				w.Selected.Add(node);
				Clipboard.Clear();
				w.Click("screenShotButtonItem");
				Assert.True(Clipboard.ContainsImage());

				using (var shot = w.Selected.GetProcessScreenshot())
				{
					Assert.Equal(w.Selected.Size, shot.Size);
					var inside = shot.GetPixel(node.BoundingBox.X + node.BoundingBox.Width / 2, node.BoundingBox.Y + 3);
					Assert.NotEqual(shot.GetPixel(shot.Width - 2, shot.Height - 2), inside);
				}
			}
		}

		[Fact]
		public void LayoutsHideAndShowThePanelsAndAreRemembered()
		{
			using (var w = new MainWindow())
			{
				try
				{
					var layouts = w.Field<DevExpress.XtraBars.BarSubItem>("layoutsSubMenuItem").ItemLinks.Cast<DevExpress.XtraBars.BarItemLink>().ToDictionary(l => l.Caption, l => l.Item);
					var nodes = w.Field<DevExpress.XtraBars.Bar>("nodesBar");
					var sidebar = w.Field<DockPanel>("sidebarPanelContainer");
					var console = w.Field<DockPanel>("consoleOutputDockPanel");

					layouts["Simplified"].PerformClick();
					Assert.False(nodes.Visible);
					Assert.Equal(DockVisibility.Hidden, sidebar.Visibility);
					Mice.Utility.Settings.ApplicationLayoutSettings.CurrentLayout = "";
					Mice.Utility.Settings.ApplicationLayoutSettings.Load();
					Assert.Equal("Simplified", Mice.Utility.Settings.ApplicationLayoutSettings.CurrentLayout);

					// VIEW › Console Output shows its panel in any layout.
					Assert.Equal(DockVisibility.Hidden, console.Visibility);
					w.Click("consoleOutputMenuItem");
					Assert.Equal(DockVisibility.Visible, console.Visibility);

					layouts["Advanced"].PerformClick();
					Assert.True(nodes.Visible);
					Assert.Equal(DockVisibility.Visible, sidebar.Visibility);
				}
				finally
				{
					Mice.Utility.Settings.ApplicationLayoutSettings.CurrentLayout = "Advanced";
					Mice.Utility.Settings.ApplicationLayoutSettings.Save();
				}
			}
		}

		[Fact]
		public void NodeMenuAndSearchOfferTheRegisteredNodesBehindTheLicence()
		{
			using (var w = new MainWindow())
			{
				var buttons = new List<DevExpress.XtraBars.BarButtonItem>();
				var menus = new Stack<DevExpress.XtraBars.BarItemLinkCollection>();
				menus.Push(w.Field<DevExpress.XtraBars.Bar>("nodesBar").ItemLinks);
				while (menus.Count > 0)
					foreach (DevExpress.XtraBars.BarItemLink link in menus.Pop())
						if (link.Item is DevExpress.XtraBars.BarSubItem sub) menus.Push(sub.ItemLinks);
						else buttons.Add((DevExpress.XtraBars.BarButtonItem)link.Item);

				int listed = System.Xml.Linq.XElement.Load(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "MenuDefinition.xml")).Descendants("Button").Count();
				Assert.Equal(listed, buttons.Count);
				Assert.All(buttons, b => Assert.True(b.Enabled && ((Type)b.Tag).IsSubclassOf(typeof(Node)), b.Caption));

				// Typing in Find Node lists the matching nodes. Choosing one adds nothing: the licence refuses every node.
				var box = Kit.All(w.Field<Control>("toolbarFormControl")).OfType<ComboBox>().Single();
				box.Text = "dilate";
				System.Threading.SynchronizationContext.SetSynchronizationContext(new ThisThread(box));
				Kit.Call(box, "OnTextUpdate", EventArgs.Empty);
				for (int i = 0; i < 100 && box.Items.Count == 0; i++) { System.Threading.Thread.Sleep(20); Application.DoEvents(); }
				Assert.Equal(new[] { "NodeImageDilate", "NodeMaskDilate" }, box.Items.Cast<object>().Select(o => o.ToString()));
				w.Answers.Enqueue("Close");
				box.SelectedIndex = 1;
				Kit.Call(box, "OnSelectionChangeCommitted", EventArgs.Empty);
				Assert.StartsWith("License", w.Dialogs.Single());
				Assert.Empty(w.Selected.CurrentProcess.Nodes);
				Assert.Equal("Mask » Morphology", Mice.Utility.UI.Search.SearchHelper.SearchRecords.Single(r => r.Used > 0).MenuPath);
				Assert.Equal("", box.Text);
			}
		}

		[Fact]
		public void ImportMenuAddsAReaderForTheChosenFile()
		{
			string folder = Kit.TempFolder(), mhd = Path.Combine(folder, "mask.mhd"), nrrd = Path.Combine(folder, "image.nrrd"), csv = Path.Combine(folder, "table.csv");
			try
			{
				File.WriteAllText(mhd, "ObjectType = Image\nNDims = 3\nDimSize = 2 2 1\nElementNumberOfChannels = 1\nElementType = MET_UCHAR\nElementDataFile = mask.raw\n");
				File.WriteAllBytes(Path.Combine(folder, "mask.raw"), new byte[] { 0, 1, 1, 0 });
				var header = System.Text.Encoding.ASCII.GetBytes("NRRD0004\ntype: float\ndimension: 3\nsizes: 3 2 1\nencoding: raw\nendian: little\nspace: left-posterior-superior\nspace directions: (1,0,0) (0,1,0) (0,0,1)\nspace origin: (0,0,0)\n\n");
				File.WriteAllBytes(nrrd, header.Concat(new float[] { 0, 1, 2, 3, 4, 5 }.SelectMany(BitConverter.GetBytes)).ToArray());
				File.WriteAllText(csv, "a;b\n1;2\n3;4\n");

				using (var w = new MainWindow())
				{
					var tab = w.Selected;
					w.Answers.Enqueue(mhd);
					w.Click("importMHDButton");
					w.Answers.Enqueue(nrrd);
					w.Click("importNrrdButton");
					w.Answers.Enqueue(csv);
					w.Click("importCSVButton");

					var readers = tab.CurrentProcess.Nodes;
					Assert.Equal(new[] { typeof(NodeReadMHD), typeof(NodeReadNrrd), typeof(NodeReadCSV) }, readers.Select(n => n.GetType()));
					Assert.Equal("image.nrrd", readers[1].Description);
					Assert.Equal(typeof(Mice.Types.Image4DBool), readers[0].Outputs.Values.Single().ValueType);

					foreach (var reader in readers) reader.Evaluate();
					var mask = readers[0].Outputs.Values.Single().GetValue<Mice.Types.Image4DBool>();
					Assert.Equal(new[] { false, true, true, false }, Enumerable.Range(0, 4).Select(i => mask[i]));
					Assert.Equal(new[] { "C1" }, readers[1].Outputs.Keys);
					Assert.Equal(5f, readers[1].Outputs["C1"].GetValue<Mice.Types.Image4DFloat>()[2, 1, 0]);
					var table = readers[2].Outputs["Data"].GetValue<Mice.Types.DataCollection>().Data;
					Assert.Equal("4", table.Rows[2][1].ToString());

					// The chosen type stays with the reader when the process is reopened.
					var reopened = MiceProcess.Load(tab.CurrentProcess.GenerateXML());
					Assert.False(reopened.LoadError);
					Assert.Equal(typeof(Mice.Types.Image4DBool), reopened.Nodes[0].Outputs.Values.Single().ValueType);
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}
	}
}
