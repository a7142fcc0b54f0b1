using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Tests.Run
{
	/// <summary>What the run and viewer tests share: forms to host controls, the program's private handlers, small images.</summary>
	static class RunKit
	{
		const BindingFlags Any = BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance;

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

		public static Form Host(Control control, int width = 640, int height = 480)
		{
			Form form = new Form { Width = width, Height = height, StartPosition = FormStartPosition.Manual };
			control.Dock = DockStyle.Fill;
			form.Controls.Add(control);
			form.Show();
			Pump();
			return form;
		}

		public static void Pump()
		{
			for (int i = 0; i < 5; i++) Application.DoEvents();
		}

		public static T Get<T>(object o, string name)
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

		/// <summary>What Node.Run does once the licence lets it through: evaluate, then take the status the outputs give.</summary>
		public static void Eval(params Node[] nodes)
		{
			foreach (Node n in nodes)
			{
				n.Evaluate();
				n.UpdateStatus();
			}
		}

		public static void Connect(NodeIO output, NodeIO input)
		{
			// As the canvas links two ports.
			output.Parent.DoConnection(output, input);
		}

		/// <summary>An 8 x 8 x depth image of 1 mm voxels at the origin, filled by voxel index.</summary>
		public static Image4DFloat Image(string name, int depth, Func<int, int, int, float> value)
		{
			Image4DFloat image = Image4DFloat.CreateEmpty(name, 8, 8, depth, 1, 1, 1, 1, new Vector3(0, 0, 0), Matrix3.Identity);
			for (int z = 0; z < depth; z++)
				for (int y = 0; y < 8; y++)
					for (int x = 0; x < 8; x++)
						image[x, y, z, 0] = value(x, y, z);
			return image;
		}

		/// <summary>A node holding an image on its ready output, as a reader leaves it after a run; placed on the canvas first if one is given.</summary>
		public static NodeImageCreate Source(Image4D image, Controls.MiceProcessControl panel = null)
		{
			NodeImageCreate node = new NodeImageCreate();
			if (image is Image4DBool) node.IType = Image4D.ImageType.Mask;
			panel?.Add(node);
			node.Outputs["Out"].SetValue(image);
			node.SetAllOutputsReady();
			node.UpdateStatus();
			return node;
		}

		public static string TempFile(string extension)
		{
			string folder = Path.Combine(Path.GetTempPath(), "mice-run-tests");
			Directory.CreateDirectory(folder);
			return Path.Combine(folder, Guid.NewGuid().ToString("N") + extension);
		}
	}
}
