using Razorvine.Pickle;
using System;
using System.Collections.Generic;
using System.Drawing.Imaging;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows.Forms;

namespace Mice.Utility.Python
{
    /// <summary>
    /// Provides generalized methods for calling python functions.
    /// </summary>
    static class PythonManager
    {
        /// <summary>
        /// Path to the python executable.
        /// </summary>
        public static string PythonExe = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Python\\python.exe";
        /// <summary>
        /// Path to the python home directory.
        /// </summary>
        public static string PythonHome = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Python\\";
        /// <summary>
        /// Path to the python template sources.
        /// </summary>
        public static string PythonTemplates = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Python\\Templates\\";
        /// <summary>
        /// Work directory for temporary files used by the python wrappers.
        /// </summary>
        public static string WorkDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MICE Toolkit\", @"python\");
        /// <summary>
        /// Directory name for the template micetools python module.
        /// </summary>
        public static string IncludeDirectory = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName + "\\External\\Python\\rennovia\\";
        /// <summary>
        /// The url for trained ai networks.
        /// </summary>
        public static string NetworksURL = "https://s3.eu-north-1.amazonaws.com/alsalio/networks/";
        /// <summary>
        /// The directory for trained ai network files.
        /// </summary>
        public static string NetworksDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MICE Toolkit\", @"networks\");

        /// <summary>
        /// List of PythonDaemons.
        /// </summary>
        public static List<PythonDaemon> Daemons = new List<PythonDaemon>();
        /// <summary>
        /// Queue of PythonJobs.
        /// </summary>
        public static Queue<PythonJob> Jobs = new Queue<PythonJob>();
        /// <summary>
        /// Dictionary of PythonNetworkInstances.
        /// </summary>
        public static Dictionary<string, PythonNetworkInstance> Networks = new Dictionary<string, PythonNetworkInstance>();

        /// <summary>
        /// The number of seconds before an inactive python instance is stopped.
        /// </summary>
        public static int ServerTimeout = 300;

        /// <summary>
        /// The python main template.
        /// </summary>
        public static List<string> MainTemplate = new List<string>();
        /// <summary>
        /// The python mice plugin template.
        /// </summary>
        public static List<string> MicePluginTemplate = new List<string>();

        private static System.Timers.Timer jobCheckTimer;

        // Constructor.
        // Reads the template files and builds the network list.
        static PythonManager()
        {
            try
            {
                MainTemplate = File.ReadAllLines(Path.Combine(PythonTemplates, "main.py")).ToList();
                MicePluginTemplate = File.ReadAllLines(Path.Combine(PythonTemplates, "miceplugin.py")).ToList();
            }
            catch
            {
                // Any read failure is replaced by this message. Because this runs in a static
                // constructor, the first use of PythonManager fails with a
                // TypeInitializationException wrapping it.
                throw new Exception("Missing Python plugin template files, please re-install MICE Toolkit.");
            }

            BuildNetworkFiles();
        }

        private static void BuildNetworkFiles()
        {
            if (!Directory.Exists(NetworksDirectory))
            {
                try
                {
                    // A failure to create the directory is swallowed here, and any error surfaces
                    // at the GetFiles call instead.
                    Directory.CreateDirectory(NetworksDirectory);
                }
                catch
                {
                    // Continue
                }
            }

            // Every file in every subdirectory counts as a network, whatever its extension. This
            // throws if the directory could not be created above.
            string[] files = Directory.GetFiles(NetworksDirectory, "*.*", SearchOption.AllDirectories);
            foreach (var file in files)
            {
                var item = new PythonNetworkInstance(file);

                // When two files map to the same ID, the first one returned by GetFiles is kept
                // and the rest are ignored.
                if (!Networks.ContainsKey(item.ID))
                {
                    Networks.Add(item.ID, item);
                }
            }
        }

        private static void JobCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // Each tick drains the shared queue in order. A job that finds no idle daemon blocks
            // this timer thread, polling every 10 ms until one frees up, so later jobs wait behind
            // it.
            while (Jobs.Count > 0)
            {
                PythonJob job;
                lock (Jobs) job = Jobs.Dequeue();
                bool ran = false;

                while (!ran)
                {
                    foreach (var daemon in Daemons)
                    {
                        if (!daemon.Busy)
                        {
                            job.Run(daemon);
                            ran = true;
                            break;
                        }
                    }

                    if (!ran)
                    {
                        Thread.Sleep(10);
                    }
                }
            }

            // AutoReset is false, so the timer is restarted only after the queue is drained. This
            // means handler runs never overlap.
            jobCheckTimer.Start();
        }

        /// <summary>
        /// Starts the python job finder daemon server pool, launching a daemon for each processor - 1, and at least one.
        /// </summary>
        /// <param name="startPort">The first port to use.</param>
        public static void StartJobDaemons(int startPort)
        {
            // Clamps the first port into 1024..65535. Values above the range restart at 1024
            // rather than being capped at 65535.
            startPort = startPort > 65535 ? 1024 : startPort;
            startPort = startPort < 1024 ? 1024 : startPort;

            int port = startPort;
            // One daemon per processor minus one, but at least one, so a single-processor machine
            // still has a daemon for the queued jobs.
            for (int i = 0; i < Math.Max(1, Environment.ProcessorCount - 1); i++)
            {
                var item = new PythonDaemon(port, ServerTimeout);
                Daemons.Add(item);
                // Ports wrap from 65535 back to 1024. With startPort 65534 and four daemons, the
                // ports are 65534, 65535, 1024, 1025.
                port = port < 65535 ? port + 1 : 1024;
            }

            // Repeated calls add more daemons but never a second timer.
            if (jobCheckTimer == null)
            {
                jobCheckTimer = new System.Timers.Timer(100);
                jobCheckTimer.Elapsed += JobCheckTimer_Elapsed;
                jobCheckTimer.AutoReset = false;
                jobCheckTimer.Start();
            }
        }

        /// <summary>
        /// Queues a python function call for the network's daemon.
        /// </summary>
        /// <param name="networkId">The id of the neural network to use.</param>
        /// <param name="method">The name of the python method to invoke.</param>
        /// <param name="arguments">The arguments to pass to the method.</param>
        /// <returns></returns>
        public static PythonJob CallNetwork(string networkId, string method, object[] arguments)
        {
            var item = new PythonJob();
            item.Method = method;
            item.Arguments = arguments;
            // An unknown networkId throws KeyNotFoundException, and nothing is queued.
            lock (Networks[networkId].Jobs) Networks[networkId].Jobs.Enqueue(item);

            return item;
        }

        /// <summary>
        /// Queues a python script for the network's daemon.
        /// </summary>
        /// <param name="networkId">The id of the neural network to use.</param>
        /// <param name="script">The code to execute.</param>
        /// <returns></returns>
        public static PythonJob CallNetwork(string networkId, List<string> script)
        {
            var item = new PythonJob();
            item.Method = "execute_string";
            // The lines are joined into a single string and passed to the python execute_string
            // method.
            item.Arguments = new object[] { string.Join(Environment.NewLine, script.ToArray()) };
            lock (Networks[networkId].Jobs) Networks[networkId].Jobs.Enqueue(item);

            return item;
        }

        /// <summary>
        /// Queues a python function call for the daemon pool.
        /// </summary>
        /// <param name="method">The name of the python method to invoke.</param>
        /// <param name="arguments">The arguments to pass to the method.</param>
        /// <returns></returns>
        public static PythonJob Call(string method, object[] arguments)
        {
            var item = new PythonJob();
            item.Method = method;
            item.Arguments = arguments;
            lock (Jobs) Jobs.Enqueue(item);

            return item;
        }

        /// <summary>
        /// Unloads any networks that are currently loaded and frees the memory.
        /// </summary>
        public static void ClearNetworks()
        {
            foreach (var item in Networks.Values)
            {
                // Each network's daemon is stopped before the dictionary is emptied. Afterwards,
                // CallNetwork fails for every ID until networks are added again.
                item.Dispose();
            }
            Networks.Clear();
        }

        /// <summary>
        /// Stops the python daemon servers.
        /// </summary>
        public static void StopDaemons()
        {
            foreach (var daemon in Daemons)
            {
                daemon.Stop();
            }

            // Networks are disposed here but stay in the dictionary.
            foreach (var network in Networks.Values)
            {
                network.Dispose();
            }
        }
    }

    /// <summary>
    /// Represents a loaded python neural network and its python process
    /// </summary>
    class PythonNetworkInstance : IDisposable
    {
        private System.Timers.Timer jobCheckTimer;

        /// <summary>
        /// The id of the network instance.
        /// </summary>
        public string ID { get; set; }

        /// <summary>
        /// The DateTime the network instance last ran a job.
        /// </summary>
        public DateTime LastUsed { get; set; }

        /// <summary>
        /// The network file this network instance points to.
        /// </summary>
        public FileInfo NetworkFile { get; private set; }

        /// <summary>
        /// The daemon this network instance is using.
        /// </summary>
        public PythonDaemon Daemon { get; private set; }

        /// <summary>
        /// True if the network is currently loaded.
        /// </summary>
        public bool Loaded { get; set; }

        /// <summary>
        /// The job queue for this network.
        /// </summary>
        public Queue<PythonJob> Jobs = new Queue<PythonJob>();

        private ThreadSafeRandom rand = new ThreadSafeRandom();

        /// <summary>
        /// Creates a new python network instance.
        /// </summary>
        /// <param name="networkFile">The neural network file to use.</param>
        public PythonNetworkInstance(string networkFile)
        {
            NetworkFile = new FileInfo(networkFile);
            Loaded = false;
            // The ID is the file name up to its first dot. For example, "liver.v2.h5" gives
            // "liver", so files differing only after the first dot share one ID.
            ID = NetworkFile.Name.Split('.')[0];
            LastUsed = DateTime.Now;

            // The timer looks for queued jobs from the start; the first job's load creates the
            // daemon.
            jobCheckTimer = new System.Timers.Timer(100);
            jobCheckTimer.Elapsed += JobCheckTimer_Elapsed;
            jobCheckTimer.AutoReset = false;
            jobCheckTimer.Start();
        }

        /// <summary>
        /// Loads the network file into the network instance.
        /// </summary>
        public void LoadNetwork()
        {
            if (!Loaded)
            {
                try
                {
                    if (Daemon == null)
                    {
                        CreateDaemon();
                    }

                    // Backslashes are doubled so the Windows path survives as a python string
                    // literal. The doubled braces are interpolation escapes and produce single
                    // braces in the python dict.
                    Daemon.Call(
                        new List<string> {
                            $"import nethin.models as models",
                            $"import nethin.layers as layers",
                            $"model = models.UNet.load('{ NetworkFile.FullName.Replace(@"\", @"\\") }', custom_objects ={{ \"MaxPooling2D\": layers.MaxPooling2D, \"MaxUnpooling2D\": layers.MaxUnpooling2D}}, device='/device:GPU:0')"
                        });

                    // This is reached only if the call did not throw. After a failed load, Loaded
                    // stays false and the next job retries the load.
                    Loaded = true;
                }
                catch
                {
                    // continue
                }
            }
        }

        /// <summary>
        /// Creates or resets the network instance daemon.
        /// </summary>
        public void CreateDaemon()
        {
            // The port is picked at random in 2048..4095.
            int port = 2048 + rand.Next(2048);
            Daemon = new PythonDaemon(port, 300);
            // All calls through this daemon go to its PersistentProxy.
            Daemon.DefaultProxy = Daemon.PersistentProxy;
        }

        private void JobCheckTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // At most one job is handled per tick, and only while the daemon is idle or not yet
            // made. Loading happens before the dequeue, so the job that triggers a load is the
            // first one run on it.
            if (Jobs.Count > 0 && (Daemon == null || !Daemon.Busy))
            {
                LoadNetwork();

                PythonJob job;
                lock (Jobs) job = Jobs.Dequeue();
                if (Loaded)
                {
                    LastUsed = DateTime.Now;
                    job.Run(Daemon);
                }
                else
                {
                    // A failed load fails just this job. The remaining queued jobs each retry the
                    // load in turn.
                    job.Fail("Failed to load network");
                }
            }

            // The timer is restarted manually because AutoReset is false, so ticks for one
            // instance never overlap.
            jobCheckTimer.Start();
        }

        /// <summary>
        /// Unloads the network to free memory.
        /// </summary>
        public void Dispose()
        {
            if (Daemon != null)
            {
                // The daemon is stopped before it is disposed. It is then set to null so
                // LoadNetwork creates a fresh one on the next load.
                Daemon.Stop();
                Daemon.Dispose();
                Daemon = null;
            }
        }
    }
}
