using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;

namespace Mice.Tests.Scripting
{
	// Answers the next modal windows the way a user would: a file dialog gets a file name typed in, a folder
	// dialog gets a folder chosen, any other window is handed to a callback; then the window is confirmed.
	static class Answer
	{
		public static void Next(params object[] answers)
		{
			var queue = new Queue<object>(answers);
			var timer = new Timer { Interval = 50 };
			var done = new HashSet<Form>();
			timer.Tick += (s, e) =>
			{
				var form = Application.OpenForms.Cast<Form>().LastOrDefault(f => f.Modal && !done.Contains(f));
				if (form == null) return;
				done.Add(form);
				object answer = queue.Dequeue();
				if (queue.Count == 0) timer.Stop();
				if (answer is Action<Form> act)
				{
					act(form);
					return;
				}
				var controls = All(form).ToList();
				var tree = controls.FirstOrDefault(c => c.GetType().Name == "FolderBrowserTreeView");
				if (tree != null)
					((FolderBrowserDialog)tree.GetType().GetField("parentDialog", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(tree)).SelectedPath = (string)answer;
				else
					controls.OfType<ComboBox>().First(c => c.Text == "").Text = (string)answer;
				controls.OfType<Button>().First(b => b.Text == "OK" || b.Text == "Open" || b.Text == "Save").PerformClick();
			};
			timer.Start();
		}

		static IEnumerable<Control> All(Control c)
		{
			foreach (Control k in c.Controls)
			{
				yield return k;
				foreach (Control d in All(k)) yield return d;
			}
		}
	}
}
