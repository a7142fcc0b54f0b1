using System;
using System.Collections.Generic;
using System.Threading;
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
			// The daemon starts External/Python/rpc/server.py with the interpreter beside the program, here the system's.
			string oldExe = PythonManager.PythonExe;
			PythonManager.PythonExe = PythonRig.Python;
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
			}
			finally
			{
				daemon.Stop();
				PythonManager.PythonExe = oldExe;
			}
		}
	}
}
