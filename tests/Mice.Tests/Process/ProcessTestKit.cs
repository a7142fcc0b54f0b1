using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using DevExpress.XtraBars;
using Mice.Controls;
using Mice.Nodes;
using Mice.Utility.Settings;

namespace Mice.Tests.Processes
{
	/// <summary>
	/// The program's main window for one test. Its modal windows are answered in turn, as a user
	/// would: a button caption presses that button, a path is typed into a file dialog.
	/// </summary>
	sealed class MainWindow : IDisposable
	{
		public readonly MainForm Form;
		public readonly List<string> Dialogs = new List<string>();
		public readonly Queue<object> Answers = new Queue<object>();
		readonly Timer timer = new Timer { Interval = 50 };

		public MainWindow()
		{
			ApplicationLayoutSettings.CurrentLayout = "Advanced";
			timer.Tick += (s, e) => Modals.Answer(Answers, Dialogs);
			timer.Start();
			Form = new MainForm(new List<string>(), new StringCollection());
			Form.Show();
			Application.DoEvents();
		}

		public T Field<T>(string name)
		{
			return Kit.Field<T>(Form, name);
		}

		public void Click(string item)
		{
			Field<BarItem>(item).PerformClick();
			Application.DoEvents();
		}

		public MiceProcessControl Selected { get { return Field<MiceProcessControl>("SelectedMicePanel"); } }

		public List<MiceProcessControl> Panels { get { return Field<List<MiceProcessControl>>("MicePanels"); } }

		public void Dispose()
		{
			Answers.Clear();
			Answers.Enqueue("Don't Save");
			Form.Close();
			timer.Stop();
			// The program has one window for its lifetime; this one stops listening to the static
			// events it joined, so later windows and tests do not reach a closed one.
			Kit.Forget(typeof(Rennovia.Licensing.LicenseManager), "AfterLicenseVerification", Form, "LicenseManager_AfterLicenseVerification");
			Kit.Forget(typeof(Rennovia.Licensing.LicenseManager), "Log", Form, "LicenseManager_Log");
			Kit.Forget(typeof(Mice.Utility.DataManagement.DataManager), "DBChanged", Field<DatabaseControl>("databaseControl"), "DataManager_DBChanged");
			Form.Dispose();
		}
	}

	/// <summary>
	/// A process canvas in a window of its own, driven through its mouse and key handlers.
	/// </summary>
	sealed class Canvas : IDisposable
	{
		// Mono's X11 driver keeps the held mouse buttons here; the canvas reads them while dragging.
		static readonly FieldInfo held = typeof(Control).Assembly.GetType("System.Windows.Forms.XplatUIX11").GetField("MouseState", BindingFlags.Static | BindingFlags.NonPublic);

		readonly Form host = new Form { ClientSize = new Size(800, 600) };
		public readonly MiceProcessControl Control = new MiceProcessControl { Dock = DockStyle.Fill };

		public Canvas()
		{
			host.Controls.Add(Control);
			host.Show();
			Application.DoEvents();
		}

		public MiceProcess Process { get { return Control.CurrentProcess; } }

		void Raise(string handler, EventArgs e)
		{
			Kit.Call(Control, handler, e);
		}

		/// <summary>Paints the canvas once, which lays out the ports and the links under the pointer.</summary>
		public void Paint()
		{
			using (var b = new Bitmap(Control.Width, Control.Height))
			using (var g = Graphics.FromImage(b))
				Raise("OnPaint", new PaintEventArgs(g, Control.ClientRectangle));
		}

		public void Move(Point p) { Raise("OnMouseMove", new MouseEventArgs(System.Windows.Forms.Control.MouseButtons, 0, p.X, p.Y, 0)); }

		public void Press(Point p)
		{
			held.SetValue(null, MouseButtons.Left);
			Raise("OnMouseDown", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
		}

		public void Release(Point p)
		{
			Raise("OnMouseUp", new MouseEventArgs(MouseButtons.Left, 1, p.X, p.Y, 0));
			held.SetValue(null, MouseButtons.None);
		}

		public void Click(Point p) { Paint(); Move(p); Press(p); Release(p); }

		public void Drag(Point from, Point to)
		{
			Paint();
			Move(from);
			Press(from);
			Move(new Point((from.X + to.X) / 2, (from.Y + to.Y) / 2));
			Move(to);
			Release(to);
		}

		public void KeyDown(Keys keys) { Raise("OnKeyDown", new KeyEventArgs(keys)); }

		public void KeyUp(Keys keys) { Raise("OnKeyUp", new KeyEventArgs(keys)); }

		public void Key(Keys keys) { KeyDown(keys); KeyUp(keys); }

		public static Point Middle(Node n) { return new Point(n.BoundingBox.X + n.BoundingBox.Width / 2, n.BoundingBox.Y + n.BoundingBox.Height / 2); }

		/// <summary>Places a node with its top left corner at a point.</summary>
		public T Place<T>(T node, int x, int y) where T : Node
		{
			Control.Add(node);
			node.SetLocation(x, y);
			Paint();
			return node;
		}

		public void Dispose()
		{
			held.SetValue(null, MouseButtons.None);
			host.Dispose();
		}
	}
}
