using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using Mice.Nodes;
using Mice.Utility.Service;
using Mice.Utility.Settings;
using Rennovia.Licensing;
using Xunit;

namespace Mice.Tests.Start
{
	// The program's start (MiceService), its command-line modes and the licence, service and help jobs.
	public class StartTests
	{
		// Per-user settings (EULA, licence key) go to a fresh folder for the test, as a fresh user would have.
		sealed class FreshUser : IDisposable
		{
			readonly string old = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");
			public readonly string Folder = Kit.TempFolder();

			public FreshUser()
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Folder);
			}

			public void Dispose()
			{
				Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", old);
				Directory.Delete(Folder, true);
			}
		}

		// MiceService is a ServiceBase, which the test project does not reference: its members are reached by name.
		static readonly Type Service = typeof(Node).Assembly.GetType("Mice.MiceService");

		static T Call<T>(string name, params object[] args)
		{
			return (T)Service.GetMethod(name, BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, args);
		}

		[Fact]
		public void ArgumentsMatchTrimmedAndCaseSensitiveAndTheValueIsTheNextToken()
		{
			Assert.True(Call<bool>("HasArgumentValue", "-m", "-monitor", new[] { "x", " -monitor " }));
			Assert.False(Call<bool>("HasArgumentValue", "-m", "-monitor", new[] { "-M", "-mon" }));

			Assert.Equal("ABC-1", Call<string>("GetArgumentValue", "-l", "-license", new[] { "-license", " \"ABC-1\" " }));
			Assert.Equal("key", Call<string>("GetArgumentValue", "-l", "-license", new[] { "-d", "-l", "'key'" }));
			// A flag with nothing after it has no value.
			Assert.Null(Call<string>("GetArgumentValue", "-l", "-license", new[] { "-l" }));
			Assert.Null(Call<string>("GetArgumentValue", "-l", "-license", new[] { "-L", "key" }));
		}

		[Fact]
		public void TheQuietEulaCheckPassesOnlyOnceThisVersionIsStoredEncrypted()
		{
			using (var user = new FreshUser())
			{
				Assert.False(Call<bool>("CheckEULAVersion", true));
				string file = Path.Combine(user.Folder, Path.GetFileName(Path.GetDirectoryName(Mice.Utility.IO.Folders.SettingsUserFolder)), "eula.dat");
				Assert.True(File.Exists(file));

				var settings = new EulaSettings();
				Assert.Equal("0.0", settings.EULAVersion);
				settings.EULAVersion = Service.Assembly.GetName().Version.ToString();
				settings.Save();
				Assert.DoesNotContain(settings.EULAVersion, File.ReadAllText(file));

				Assert.Equal(settings.EULAVersion, new EulaSettings().EULAVersion);
				Assert.True(Call<bool>("CheckEULAVersion", true));

				// Another version's acceptance does not count.
				settings.EULAVersion = "0.9.0.0";
				settings.Save();
				Assert.False(Call<bool>("CheckEULAVersion", true));
			}
		}

		// Mice.exe -l KEY, run through Main as the command line does (each run waits 3 s for the console).
		[Fact]
		public void CommandLineSetsOnlyFortyOneCharacterKeys()
		{
			var main = Service.GetMethod("Main", BindingFlags.NonPublic | BindingFlags.Static);
			bool quiet = Mice.Utility.UI.Dialog.Quiet;
			var logger = Serilog.Log.Logger;
			try
			{
				using (new FreshUser())
				{
					main.Invoke(null, new object[] { new[] { "-l", "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123" } });
					Assert.False(LicenseManager.IsKeySet());

					main.Invoke(null, new object[] { new[] { "-license", " abcde-fghij-klmno-pqrst-uvwxy-z0123-45678 " } });
					Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-45678", LicenseManager.GetLicenseKey());
				}
			}
			finally
			{
				Mice.Utility.UI.Dialog.Quiet = quiet;
				Serilog.Log.CloseAndFlush();
				Serilog.Log.Logger = logger;
			}
		}

		// With a key set the start goes on to the main form although the licence server refuses.
		[Fact]
		public void WithAKeySetTheActivationCheckLetsTheStartGoOnUnlicensed()
		{
			using (new FreshUser())
			{
				LicenseManager.SetLicenseKey("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-45678");
				Assert.True(Call<bool>("CheckActivation"));
				Assert.False(LicenseManager.LicenseOk);
			}
		}

		// A saved process (plain or gzip) opens again with its nodes, settings and connections.
		[Fact]
		public void ASavedProcessLoadsBackPlainOrCompressed()
		{
			string folder = Kit.TempFolder();
			try
			{
				foreach (bool compress in new[] { false, true })
				{
					var process = new MiceProcess { Name = "Sum", Compress = compress };
					var a = new NodeGenerateDouble { V = 2 };
					var b = new NodeGenerateDouble { V = 3 };
					var add = new NodeDoubleAdd();
					process.Nodes.AddRange(new Node[] { a, b, add });
					a.Outputs["Value"].ConnectTo(add.Inputs["In"]);
					b.Outputs["Value"].ConnectTo(add.Inputs["In"]);
					string file = Path.Combine(folder, compress + ".ice");
					process.Save(file);

					byte[] head = File.ReadAllBytes(file).Take(2).ToArray();
					Assert.Equal(compress, head[0] == 31 && head[1] == 139);

					MiceProcess loaded = MiceProcess.Load(file);
					Assert.Equal("Sum", loaded.Name);
					Assert.False(loaded.LoadError);
					var sum = loaded.Nodes.OfType<NodeDoubleAdd>().Single();
					var numbers = loaded.Nodes.OfType<NodeGenerateDouble>().ToList();
					Assert.Equal(new double[] { 2, 3 }, numbers.Select(n => n.V).OrderBy(v => v));
					foreach (var n in numbers)
						n.Evaluate();
					sum.Evaluate();
					Assert.Equal(5, sum.Outputs["Value"].GetValue<double>());
				}
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// The monitor queues .ice files below its folders once each, and without the licence processes (and deletes) none.
		[Fact]
		public void TheMonitorQueuesIceFilesButTheRefusedLicenceProcessesNone()
		{
			string folder = Kit.TempFolder();
			try
			{
				Directory.CreateDirectory(Path.Combine(folder, "sub"));
				string[] ice = { Path.Combine(folder, "a.ice"), Path.Combine(folder, "sub", "b.ice") };
				foreach (string f in ice)
					new MiceProcess().Save(f);
				File.WriteAllText(Path.Combine(folder, "notes.txt"), "");

				var monitor = new MonitorService();
				monitor.AddFolder(folder);
				monitor.AddFolder(Path.Combine(folder, "missing"));
				Assert.Single(monitor.Folders);
				monitor.BuildQueue();
				monitor.BuildQueue();
				Assert.Equal(ice.OrderBy(f => f), monitor.FileQueue.OrderBy(f => f));

				monitor.Running = true;
				var worker = new Thread(monitor.Run);
				worker.Start();
				Thread.Sleep(300);
				monitor.Stop();
				Assert.True(worker.Join(5000));

				Assert.False(monitor.Running);
				Assert.Equal(2, monitor.FileQueue.Count);
				Assert.All(ice, f => Assert.True(File.Exists(f)));
			}
			finally
			{
				Directory.Delete(folder, true);
			}
		}

		// The service settings keep folders normalised and without duplicates, and save and load them.
		[Fact]
		public void ServiceSettingsKeepFoldersOnceAndSurviveSaveAndLoad()
		{
			string file = Path.Combine(Mice.Utility.IO.Folders.SettingsSharedFolder, "service.settings.xml");
			var folders = ServiceSettings.Folders;
			int interval = ServiceSettings.UpdateInterval;
			byte[] original = File.Exists(file) ? File.ReadAllBytes(file) : null;
			string folder = Kit.TempFolder().ToLower();
			try
			{
				ServiceSettings.SetFolders(new System.Collections.Generic.List<string>());
				Assert.True(ServiceSettings.AddFolder("  " + folder + " "));
				Assert.False(ServiceSettings.AddFolder(folder));
				Assert.False(ServiceSettings.AddFolder(Path.Combine(folder, "missing")));
				Assert.Equal(new[] { folder }, ServiceSettings.Folders);
				// A folder named with a character that XML escapes comes back as it was.
				string rd = Directory.CreateDirectory(Path.Combine(folder, "r&d")).FullName;
				Assert.True(ServiceSettings.AddFolder(rd));

				ServiceSettings.UpdateInterval = 42;
				ServiceSettings.Save();
				ServiceSettings.SetFolders(new System.Collections.Generic.List<string>());
				ServiceSettings.UpdateInterval = 1;
				Assert.True(ServiceSettings.Load());
				Assert.Equal(new[] { folder, rd }, ServiceSettings.Folders);
				Assert.Equal(42, ServiceSettings.UpdateInterval);

				Assert.True(ServiceSettings.RemoveFolder(folder));
				Assert.True(ServiceSettings.RemoveFolder(rd));
				Assert.Empty(ServiceSettings.Folders);
			}
			finally
			{
				if (original != null) File.WriteAllBytes(file, original);
				ServiceSettings.SetFolders(folders);
				ServiceSettings.UpdateInterval = interval;
				Directory.Delete(folder, true);
			}
		}

		// Activate/Change Key with a refused key keeps the earlier key and leaves the dialog open.
		[Fact]
		public void ARefusedActivationRestoresTheEarlierKey()
		{
			using (new FreshUser())
			{
				LicenseManager.SetLicenseKey("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-45678");
				using (var form = new ActivateLicenseForm("License Key", "Please enter the license key you would like to activate."))
				{
					form.Show();
					var activate = Kit.Field<SimpleButton>(form, "activateButton");

					form.SetLicKey("SHORT-KEY");
					Assert.False(activate.Enabled);
					form.SetLicKey(" ZZZZZ-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-45678 ");
					Assert.True(activate.Enabled);

					// The button takes no focus, so a click is its handler.
					Kit.Call(form, "activateButton_Click", activate, EventArgs.Empty);
					Assert.Equal("Could not activate license.", Kit.Field<Label>(form, "statusLabel").Text);
					Assert.NotEqual(DialogResult.OK, form.DialogResult);
					Assert.True(activate.Enabled);
					Assert.Equal("ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z0123-45678", LicenseManager.GetLicenseKey());
				}
			}
		}

		// About opens without licence features and lists the third-party licence files shipped beside the program.
		[Fact]
		public void AboutShowsTheLicenseeAndTheShippedThirdPartyLicences()
		{
			string cwd = Environment.CurrentDirectory;
			try
			{
				Environment.CurrentDirectory = Path.GetDirectoryName(Service.Assembly.Location);
				using (var about = new Mice.Forms.AboutForm("Licensed to: Someone"))
				{
					Assert.Equal("Licensed to: Someone", Kit.Field<Control>(about, "licenseLabel").Text);
					string doc = (string)Kit.Call(about, "BuildLicenseDocument");
					Assert.Contains("############################### NuGet packages ###############################", doc);
					Assert.Contains("Newtonsoft.Json 13.0.3", doc);
				}
			}
			finally
			{
				Environment.CurrentDirectory = cwd;
			}
		}
	}
}
