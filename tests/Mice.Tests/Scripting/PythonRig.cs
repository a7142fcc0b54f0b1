using System;
using System.IO;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Plugin;
using Mice.Utility.Python;
using Mice.Utility.Settings;

namespace Mice.Tests.Scripting
{
	// Points the plugin library and the plugins' work folders at a temporary folder (a main window opened by
	// another test run clears the user's work folders) and, as a Linux user would in the Python settings, the
	// plugins at this machine's interpreter; puts everything back after.
	class PythonRig : IDisposable
	{
		public const string Python = "/usr/bin/python3";
		public readonly string Folder = Kit.TempFolder();
		readonly string oldPluginPath = PluginManager.PluginPath;
		readonly bool oldExternal = PythonSettings.UseExternalInterpreter;
		readonly string oldInterpreter = PythonSettings.PythonInterpreter;
		readonly string oldWork = PythonManager.WorkDirectory;

		public PythonRig()
		{
			PythonSettings.UseExternalInterpreter = true;
			PythonSettings.PythonInterpreter = Python;
			PluginManager.PluginPath = Path.Combine(Folder, "plugins");
			PythonManager.WorkDirectory = Path.Combine(Folder, "work");
		}

		public void Dispose()
		{
			PythonSettings.UseExternalInterpreter = oldExternal;
			PythonSettings.PythonInterpreter = oldInterpreter;
			PluginManager.PluginPath = oldPluginPath;
			PythonManager.WorkDirectory = oldWork;
			PluginManager.PluginLibrary.Clear();
			Directory.Delete(Folder, true);
		}

		// An image node as a user adds it (Image › Create), its voxels then numbered 0, 1, 2...
		public static NodeImageCreate Ramp(int sx, int sy, int sz, int st)
		{
			return Ramp(new NodeImageCreate() { MatrixX = sx, MatrixY = sy, MatrixZ = sz, MatrixT = st });
		}

		public static NodeImageCreate Ramp(NodeImageCreate source)
		{
			source.ImageName = "Ramp";
			source.Evaluate();
			var image = source.Outputs["Out"].GetValue<Image4DFloat>();
			for (int i = 0; i < image.Count; i++) image[i] = i;
			return source;
		}
	}
}
