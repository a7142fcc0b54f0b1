using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.Python;
using Xunit;

namespace Mice.Tests.Scripting
{
	public class DaemonTests
	{
		static PythonJob Run(PythonDaemon daemon, string script)
		{
			var job = new PythonJob() { Method = "execute_string", Arguments = new object[] { script } };
			job.Run(daemon);
			for (int i = 0; i < 300 && (job.Status == PythonJob.PythonJobStatus.Wait || job.Status == PythonJob.PythonJobStatus.Running); i++)
				Thread.Sleep(50);
			return job;
		}

		[Fact]
		public void DaemonRunsJobsInANamespaceItKeeps()
		{
			// The daemon starts External/Python/rpc/server.py with the interpreter beside the program, which the build
			// links to the system's.
			var daemon = new PythonDaemon(20000 + new Random().Next(20000), 60);
			try
			{
				var first = Run(daemon, "import numpy as np\nimage = rennovia.image.Image4D([2, 3, 4, 1])\nprint(image.shape)");
				Assert.Equal(PythonJob.PythonJobStatus.Done, first.Status);
				Assert.Equal("(2, 3, 4, 1)\n", first.Output);
				Assert.False(daemon.Busy);

				// A network's daemon keeps what earlier jobs defined.
				daemon.DefaultProxy = daemon.PersistentProxy;
				Run(daemon, "model = 6 * 7");
				Assert.Equal("42\n", Run(daemon, "print(model)").Output);

				var failed = Run(daemon, "print('before')\nundefined_name");
				Assert.Equal(PythonJob.PythonJobStatus.Error, failed.Status);
				Assert.Equal("before\n", failed.Output);
				Assert.Contains("NameError", failed.Error);

				// A fresh namespace for each call of the volatile object.
				var result = (object[])daemon.CallVolatile("execute_string", new object[] { "print(model)" });
				Assert.Equal(false, result[3]);

				// Calls for the daemon pool made on several threads at once are all queued.
				var queued = new System.Collections.Concurrent.ConcurrentBag<PythonJob>();
				Parallel.For(0, 8, _ =>
				{
					for (int k = 0; k < 1000; k++) queued.Add(PythonManager.Call("execute_string", new object[] { "pass" }));
				});
				Assert.True(new HashSet<PythonJob>(PythonManager.Jobs).SetEquals(queued) && PythonManager.Jobs.Count == queued.Count);
			}
			finally
			{
				PythonManager.Jobs.Clear();
				daemon.Stop();
			}
		}

		[Fact]
		public async Task NetworkNodeRunsItsModelOnTheNetworksOwnDaemon()
		{
			// The synthetic CT node queues its script for the network's daemon, which loads the model once. Neither
			// TensorFlow nor the network library is installed here, so small modules of those names go on the daemon's
			// path: the model the network file loads "predicts" the sum of the water and fat channels.
			string folder = Kit.TempFolder();
			var modules = new Dictionary<string, string>
			{
				{ "tensorflow.py", "class logging:\n    ERROR = 40\n    def set_verbosity(level):\n        pass\n" },
				{ "keras/__init__.py", "" },
				{ "keras/backend.py", "" },
				{ "nethin/__init__.py", "" },
				{ "nethin/layers.py", "MaxPooling2D = MaxUnpooling2D = None\n" },
				{ "nethin/models.py", "class UNet:\n    def load(path, custom_objects, device):\n        return UNet()\n\n" +
					"    def predict_on_batch(self, data):\n        return data[..., :1] + data[..., 1:]\n" },
			};
			foreach (var module in modules)
			{
				Directory.CreateDirectory(Path.GetDirectoryName(Path.Combine(folder, module.Key)));
				File.WriteAllText(Path.Combine(folder, module.Key), module.Value);
			}
			string network = Path.Combine(folder, "UNet_dixon_water_fat_192_192_vanilla.h5");
			File.WriteAllText(network, "");
			string oldPath = Environment.GetEnvironmentVariable("PYTHONPATH");
			Environment.SetEnvironmentVariable("PYTHONPATH", folder);
			var instance = new PythonNetworkInstance(network);
			PythonManager.Networks[instance.ID] = instance;
			try
			{
				// Water 5000 and fat 2850 give 1 and 0 after the node's scaling, water 2500 gives 0.
				var node = new NodeSynCTDixonWF();
				Rig.Feed(node, "Water", Rig.Image(8, 8, 2, 1, (x, y, z, t) => z == 0 ? 5000 : 2500));
				Rig.Feed(node, "Fat", Rig.Image(8, 8, 2, 1, (x, y, z, t) => 2850));
				// A job nobody picks up would keep the node waiting for ever.
				Task run = Task.Run(() => node.Evaluate());
				Assert.Same(run, await Task.WhenAny(run, Task.Delay(60000)));
				await run;
				var ct = Rig.Out<Image4DFloat>(node, "CT");
				Assert.Equal(new[] { 192, 192, 2 }, new[] { ct.SizeX, ct.SizeY, ct.SizeZ });
				Assert.Equal(1024, ct[96, 96, 0], 3);
				Assert.Equal(0, ct[96, 96, 1], 3);

				// While the daemon runs a long job, the scripts of nodes running side by side are all queued.
				while (instance.Daemon.Busy) Thread.Sleep(10);
				instance.Daemon.Busy = true;
				var queued = new System.Collections.Concurrent.ConcurrentBag<PythonJob>();
				await Task.WhenAll(Enumerable.Range(0, 8).Select(_ => Task.Factory.StartNew(() =>
				{
					for (int k = 0; k < 1000; k++) queued.Add(PythonManager.CallNetwork(instance.ID, new List<string> { "pass" }));
				}, TaskCreationOptions.LongRunning)));
				Assert.True(new HashSet<PythonJob>(instance.Jobs).SetEquals(queued) && instance.Jobs.Count == queued.Count);
			}
			finally
			{
				PythonManager.Networks.Remove(instance.ID);
				instance.Jobs.Clear();
				instance.Dispose();
				Environment.SetEnvironmentVariable("PYTHONPATH", oldPath);
				Directory.Delete(folder, true);
			}
		}
	}
}
