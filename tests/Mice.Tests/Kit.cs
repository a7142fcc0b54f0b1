using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Dicom;

namespace Mice.Tests
{
	/// <summary>What the tests of every folder share: temporary folders, forms to host controls, the program's private members, quiet messages, a DICOM pixel module.</summary>
	static class Kit
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

		public static string TempFolder()
		{
			return Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "mice-tests-" + Guid.NewGuid().ToString("N"))).FullName;
		}

		public static string TempFile(string extension)
		{
			return Path.Combine(TempFolder(), "file" + extension);
		}

		/// <summary>Keeps the program's plain messages from opening (they would wait for a click) until disposed.</summary>
		public static IDisposable Quiet()
		{
			bool was = Utility.UI.Dialog.Quiet;
			Utility.UI.Dialog.Quiet = true;
			return new Undo(() => Utility.UI.Dialog.Quiet = was);
		}

		sealed class Undo : IDisposable
		{
			readonly Action undo;
			public Undo(Action undo) { this.undo = undo; }
			public void Dispose() { undo(); }
		}

		/// <summary>Shows a control filling a form of its own, so that Invoke works on it.</summary>
		public static T Host<T>(T control, int width = 800, int height = 600) where T : Control
		{
			Form form = new Form { Width = width, Height = height, StartPosition = FormStartPosition.Manual };
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
			for (int i = 0; i < 5; i++) Application.DoEvents();
			return control;
		}

		public static T Field<T>(object o, string name)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
			{
				FieldInfo f = t.GetField(name, Any);
				if (f != null) return (T)f.GetValue(o);
			}
			throw new MissingMemberException(o.GetType().Name, name);
		}

		public static object Call(object o, string name, params object[] args)
		{
			for (Type t = o.GetType(); t != null; t = t.BaseType)
				foreach (MethodInfo m in t.GetMethods(Any))
					if (m.Name == name && m.GetParameters().Length == args.Length)
						return m.Invoke(o, args);
			throw new MissingMethodException(o.GetType().Name, name);
		}

		/// <summary>The pixel module of a monochrome image of unsigned samples.</summary>
		public static void Pixels(DicomDataset ds, ushort rows, ushort columns, ushort bits)
		{
			ds.Add(DicomTag.Rows, rows);
			ds.Add(DicomTag.Columns, columns);
			ds.Add(DicomTag.SamplesPerPixel, (ushort)1);
			ds.Add(DicomTag.PhotometricInterpretation, "MONOCHROME2");
			ds.Add(DicomTag.BitsAllocated, bits);
			ds.Add(DicomTag.BitsStored, bits);
			ds.Add(DicomTag.HighBit, (ushort)(bits - 1));
			ds.Add(DicomTag.PixelRepresentation, (ushort)0);
		}

		/// <summary>Takes a handler of the listener off a static event of the source.</summary>
		public static void Forget(Type source, string evt, object listener, string handler)
		{
			EventInfo e = source.GetEvent(evt);
			e.RemoveEventHandler(null, Delegate.CreateDelegate(e.EventHandlerType, listener, handler));
		}

		public static T Find<T>(Control parent, string name) where T : Control
		{
			return (T)parent.Controls.Find(name, true)[0];
		}

		public static IEnumerable<Control> All(Control c)
		{
			foreach (Control x in c.Controls)
			{
				yield return x;
				foreach (var y in All(x)) yield return y;
			}
		}
	}

	/// <summary>Answers the program's modal windows in turn, as a user would.</summary>
	static class Modals
	{
		// Mono's file dialog makes thumbnails of the pictures in the folder it opens on and hangs
		// if it is closed meanwhile. The first one, which may open on any folder, gets time for that.
		static DateTime firstFileDialog = DateTime.MaxValue;

		/// <summary>
		/// Answers every open modal window with the next answer: a file dialog gets the path typed in, a folder
		/// dialog the folder chosen, an Action&lt;Form&gt; is handed the window, a button caption presses that button;
		/// none left cancels it.
		/// </summary>
		public static void Answer(Queue<object> answers, List<string> seen)
		{
			foreach (Form f in Application.OpenForms.Cast<Form>().ToList())
			{
				if (!f.Modal || !f.Visible) continue;
				var controls = Kit.All(f).ToList();
				var fileName = controls.OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle == ComboBoxStyle.DropDown);
				if (fileName != null && firstFileDialog == DateTime.MaxValue) firstFileDialog = DateTime.Now;
				if (fileName != null && DateTime.Now - firstFileDialog < TimeSpan.FromSeconds(0.5)) continue;
				seen.Add(f.Text + ": " + string.Join(" ", controls.OfType<Label>().Select(l => l.Text)));
				object answer = answers.Count > 0 ? answers.Dequeue() : null;
				var folders = controls.FirstOrDefault(c => c.GetType().Name == "FolderBrowserTreeView");
				if (answer is Action<Form> act)
					act(f);
				else if (answer == null)
					f.DialogResult = DialogResult.Cancel;
				else if (folders != null)
				{
					Kit.Field<FolderBrowserDialog>(folders, "parentDialog").SelectedPath = (string)answer;
					controls.OfType<Button>().First(b => b.Text == "OK").PerformClick();
				}
				else if (fileName != null)
				{
					fileName.Text = (string)answer;
					controls.OfType<Button>().First(b => b.Text == "Open" || b.Text == "Save").PerformClick();
				}
				else
					controls.OfType<Button>().First(b => b.Visible && b.Text == (string)answer).PerformClick();
			}
		}

		/// <summary>Runs an action that opens modal windows, answering them in turn.</summary>
		public static List<string> While(Action action, params object[] answers)
		{
			var queue = new Queue<object>(answers);
			var seen = new List<string>();
			using (var timer = new Timer { Interval = 50 })
			{
				timer.Tick += (s, e) => Answer(queue, seen);
				timer.Start();
				action();
			}
			return seen;
		}
	}
}
