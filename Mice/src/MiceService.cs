/*
 * Starts the program in one of three ways. Arguments that include anything other than an existing
 * .ice file lead to a Windows service run or, from a console, to the deactivate, set-license and
 * monitor commands. Otherwise a named mutex decides the rest. The first instance runs NormalStart:
 * a splash shows on a second thread while the EULA, activation and update checks run, and then the
 * main form opens. A later instance broadcasts window messages instead, asking the running one to
 * show itself and to open each file. Its paths are passed through files in a shared folder.
 */
using DevExpress.Skins;
using DevExpress.UserSkins;
using DevExpress.Utils.Menu;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Rennovia.Licensing;
using Mice.Logging;
using Mice.Utility.Settings;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using Serilog.Sinks.SystemConsole.Themes;
using System;
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Security;
using System.Security.Permissions;
using System.ServiceProcess;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using DevExpress.XtraSplashScreen;
using Mice.Utility;
using Mice.Utility.UI;

namespace Mice
{
	public class MiceService : ServiceBase
	{
		/// <summary>
		/// Set only by OnStart in monitor mode; while it is null, OnStop has nothing to stop.
		/// </summary>
		Mice.Utility.Service.MonitorService monitorService = null;
		
		/// <summary>
		/// The main entry point for the application.
		/// </summary>
		[STAThread]
		static void Main(string[] args)
		{
			// The invariant culture keeps number and date formatting on this thread the same on
			// every machine locale.
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

			// Set before any image processing objects are made, so later ones default to the
			// platform threader with a single thread.
			itk.simple.ProcessObject.SetGlobalDefaultThreader("Platform");
			itk.simple.ProcessObject.SetGlobalDefaultNumberOfThreads(1);

			// Shown in the failure dialog and log; this method never changes it from -1.
			int errorcode = -1;

			var fileCollection = new StringCollection();

			try
			{
				if (args.Length>0)
				{
					foreach (String s in args)
					{
						try
						{
							// Only arguments containing ".ice" that name an existing file are
							// kept, as full paths. An exception from a malformed path is swallowed
							// so it skips just that argument.
							if (s.Contains(".ice"))
							{
								FileInfo fi = new FileInfo(s);

								if (fi.Exists)
								{
									fileCollection.Add(fi.FullName);
								}
							}
						}
						catch { }
					}
				}

				// Example: "-m" leaves the collection empty and takes this branch, while an
				// existing "scan.ice" goes on to the GUI branches below.
				if (args.Length > 0 && fileCollection.Count==0)
				{
					var service = new MiceService();

					// Mono reports Environment.UserInteractive as false, even in a terminal, so a start under it counts as interactive.
					if (Environment.UserInteractive || Type.GetType("Mono.Runtime") != null)
					{
						Mice.Utility.UI.Dialog.Quiet = true;

						// A console is allocated so the console log sink and Console.ReadKey have
						// a window to use.
						NativeMethods.AllocConsole();

						InitializeLog(Mice.Utility.Settings.ServiceSettings.LogFileName, true);

						// Deactivation wins over -l; each command returns after a 3-second pause
						// so the logged message can be read.
						if (MiceService.HasArgumentValue("-d", "-deactivate", args))
						{
							LicenseManager.ResetLicense();

							Log.Information("Deactivated license.");
							Thread.Sleep(3000);
							return;
						}

						String licensevalue = MiceService.GetArgumentValue("-l", "-license", args);
						if (licensevalue != null)
						{
							// Only a key whose trimmed length is 41 is accepted; any other length
							// is rejected with an error.
							if (licensevalue.Trim().Length != 41)
							{
								Log.Error("Can't set old style licenses with this command, please update your license.");
								Thread.Sleep(3000);
								return;
							}
							else
							{
								LicenseManager.SetLicenseKey(licensevalue.ToUpper().Trim());

								// Only the first 21 characters of the upper-cased key are logged,
								// followed by a fixed mask, so the whole key never reaches the
								// log.
								Log.Information("Key set to: " + licensevalue.Trim().ToUpper().Substring(0, 21) + "******-******-******");
								Thread.Sleep(3000);
								return;
							}
						}

						// Without -m (and without -d or -l), the interactive branch does nothing
						// and returns.
						if (MiceService.HasArgumentValue("-m", "-monitor", args))
						{
							Log.Information("*** Press any key to stop service. ***");

							// Runs the service lifecycle in this process: OnStart, wait for a key
							// press, then OnStop.
							service.OnStart(args);

							Console.ReadKey();

							service.OnStop();
						}
					}
					else
					{
						InitializeLog(Mice.Utility.Settings.ServiceSettings.LogFileName);
						// Blocks until the service control manager stops the service.
						ServiceBase.Run(service);
					}
					return;
				}
				else if (mutex.WaitOne(TimeSpan.Zero, true))
				{
					// Reached only when the named mutex was acquired without waiting, so just one
					// instance runs the GUI.
					NormalStart(fileCollection);

					// Released after the GUI closes so that a later start can acquire it.
					mutex.ReleaseMutex();
				}
				else
				{
					//This will show the other instance
					NativeMethods.PostMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.RENNOVIA_SHOWME, IntPtr.Zero, IntPtr.Zero);

					//Send files to be opened.
					if(fileCollection.Count>0)
                    {
						try
						{
							// Each path is written into a new file in the shared folder. The
							// file's random numeric name is sent as the message parameter, so the
							// running instance can find it.
							var rnd = new Random();

							Mice.Utility.IO.Folders.CreateIfMissing(Mice.Utility.IO.Folders.OpenFilesFolder);

							foreach (string s in fileCollection)
							{
								try
								{
									var random = rnd.Next(int.MaxValue);

									// Draws again until the name is not already used in the
									// folder.
									while (File.Exists(Mice.Utility.IO.Folders.OpenFilesFolder + random.ToString()))
									{
										random = rnd.Next(int.MaxValue);
									}

									File.WriteAllText(Mice.Utility.IO.Folders.OpenFilesFolder + random.ToString(), s);

									// SendMessage blocks until the receiving windows have handled
									// RENNOVIA_OPEN. The running instance can therefore read the file
									// before the next path is written.
									NativeMethods.SendMessage((IntPtr)NativeMethods.HWND_BROADCAST, NativeMethods.RENNOVIA_OPEN, random, 0);
								}
								catch { }
							}
						}
						catch { }
					}
				}
			}
			catch (Exception ex)
			{
				// Release throws when this thread does not own the mutex, as on the console path,
				// so the exception is ignored.
				try { mutex.ReleaseMutex(); } catch { }

				Dialog.Message("Error", "Code: " + errorcode.ToString() + "\n\rMessage: " + ex.Message);
				Log.Fatal("Mice exited with Code: " + errorcode.ToString() + " Message: " + ex.Message);
			}

			// Reached after the GUI run, the hand-off or a caught error. The console and service
			// branches return earlier and skip it.
			Mice.Utility.Python.PythonManager.StopDaemons();
		}

		private static void NormalStart(StringCollection fileCollection)
        {
			// Mono ends the program on any exception in a window's message handler (it reports Environment.UserInteractive as false); show it as Windows does.
			if (Type.GetType("Mono.Runtime") != null) Application.ThreadException += (s, e) => new ThreadExceptionDialog(e.Exception).ShowDialog();

			// The skin assembly is registered before any form is created, so the named skin and
			// the splash skins can resolve.
			Assembly asm = typeof(MICEToolkitSkin).Assembly;
			DevExpress.LookAndFeel.UserLookAndFeel.Default.SkinName = "MICE Toolkit Dark";
			SkinManager.Default.RegisterAssembly(asm);

			SkinManager.EnableFormSkins();
			SplashScreenManager.RegisterUserSkins(asm);

			Application.EnableVisualStyles();
			Application.SetCompatibleTextRenderingDefault(false);
			BonusSkins.Register();

			var info = new List<string>();

			try
			{
				// A failure to read GPU information is ignored. The list later gains the license
				// line and goes to MainForm.
				info.AddRange(Mice.Utility.GPU.GPUInfo.GetInfo());
			}
			catch { }

			var formSplash = new SplashScreenForm();
			// The splash runs modally on its own thread so this thread can do the checks. Every
			// later call to the splash goes through Invoke.
			var thread = new Thread(() => formSplash.ShowDialog(DevExpress.LookAndFeel.UserLookAndFeel.Default));
			// Mono's windows share one caret across threads, so painting on a second UI thread can crash it; there the splash shows on this thread.
			if (Type.GetType("Mono.Runtime") != null)
			{
				formSplash.Show();
				// On Mono an empty placeholder thread keeps the Start call and the IsAlive wait
				// below working unchanged.
				thread = new Thread(() => { });
			}
			thread.Start();

			// Polls every 10 ms until the splash reports it is shown, so the Invoke calls reach a
			// form that exists.
			while (!formSplash.IsShown)
			{
				Thread.Sleep(10);
			}

			// Dialogs are allowed here. If the EULA is refused, the splash closes and NormalStart
			// ends, and Main then releases the mutex.
			if (!CheckEULAVersion(false))
			{
				formSplash.Invoke(new Action(() => {
					formSplash.Close();
				}));

				return;
			}

			formSplash.Invoke(new Action(() => {
				formSplash.SetStatus("Checking activation..");
			}));

			if (!CheckActivation())
			{
				formSplash.Invoke(new Action(() => {
					formSplash.Close();
				}));

				return;
			}

			MainForm frm = null;

			if (LicenseManager.IsKeySet())
			{
				// Retries the activation check once after 5 seconds; LicenseOk is read again
				// below.
				if (!LicenseManager.LicenseOk)
				{
					System.Threading.Thread.Sleep(5000);

					MiceService.CheckActivation();
				}

				formSplash.Invoke(new Action(() => {
					formSplash.SetLogo(LicenseManager.HasFeature(LicenseManager.LicenseFeature.HIPAA) || LicenseManager.HasFeature(LicenseManager.LicenseFeature.TrainingMode));
				}));

				if (LicenseManager.LicenseOk)
				{
					String licText = "Licensed to " + LicenseManager.Name;
					// The info list keeps the text without the days suffix, because the string is
					// rebuilt after it is added.
					info.Add(licText);
					// Example: 20 days left appends "(20 days remaining)", and 5 days left also
					// shows a warning dialog. An expired license (negative span) gets neither.
					var expdays = LicenseManager.Expires - DateTime.Now;
					if (expdays.TotalDays >= 0)
					{
						if (expdays <= TimeSpan.FromDays(30))
						{
							licText += " (" + expdays.Days + " days remaining)";
						}

						if(expdays <= TimeSpan.FromDays(7))
                        {
							Dialog.Message("License", "This license is about to expire in " + expdays.Days + " days.");
						}
					}

					formSplash.Invoke(new Action(() => {
						formSplash.SetLicense(licText);
					}));
				}
				else
				{
					formSplash.Invoke(new Action(() => {
						formSplash.SetUnknownLicense(LicenseManager.LastMessage.Trim());
					}));
				}
			}

			formSplash.Invoke(new Action(() => {
				formSplash.SetStatus("Checking update..");
			}));

			LicenseManager.UpdateVersion =Assembly.GetExecutingAssembly().GetName().Version;
			LicenseManager.CheckUpdate("stable");

			formSplash.Invoke(new Action(() => {
				formSplash.SetStatus("Starting..");
			}));

			// MainForm is built while the splash is still up and receives the GPU and license
			// lines and the files to open.
			frm = new MainForm(info, fileCollection);


			formSplash.Invoke(new Action(() => {
				formSplash.Close();
			}));

			// Waits for the splash thread to end before this thread closes and disposes the form.
			while(thread.IsAlive)
            {
				Thread.Sleep(10);
            }
			

			formSplash.Close();
			formSplash.Dispose();

			// With no key set, the form is disposed and the message loop never starts.
			if (LicenseManager.IsKeySet())
			{
				Application.Run(frm);
			}
			else
			{
				Dialog.Message("Error", "Code: License not set.");

				frm.Dispose();
			}
		}

		protected override void OnStart(string[] args)
		{
			// Culture is set again because service callbacks are not guaranteed to run on Main's
			// thread.
			Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
			Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;

			try
			{

				// -m is accepted either in the arguments passed to OnStart or on the process
				// command line.
				if (MiceService.HasArgumentValue("-m", "-monitor", args) || 
					MiceService.HasArgumentValue("-m", "-monitor", Environment.GetCommandLineArgs()))
				{
					// Quiet mode fails rather than showing a dialog when the EULA for this version
					// has not been accepted.
					if (!CheckEULAVersion(true))
					{
						Log.Error("Please start RENNOVIA normally once before running in monitor mode.");
						Thread.Sleep(3000);
						Stop();
						return;
					}

					LicenseManager.CheckCryptlexLicenseActivation();

					if (!LicenseManager.LicenseOk)
					{
						System.Threading.Thread.Sleep(5000);

						LicenseManager.CheckCryptlexLicenseActivation();
					}

					this.monitorService = new Mice.Utility.Service.MonitorService();
					this.monitorService.Start();
				}
				else
				{
					Log.Error("To start RENNOVIA in service mode you need to run 'MICE Toolkit.exe -m'");
					// Each failure path calls Stop so the service ends instead of running idle.
					Stop();
				}
			}
			catch (Exception ex)
			{
				Log.Error(ex, "Could not start RENNOVIA Service.");
				Stop();
			}
		}

		protected override void OnStop()
		{
			if (monitorService != null)
			{
				Log.Debug("Stopping monitor service.");

				monitorService.Stop();
			}
		}

		private static void InitializeLog(string logfile, bool console = false)
		{
			// When logging is disabled, Log.Logger is left unchanged.
			if (ServiceSettings.LogEnabled)
			{
				LogContext.PushProperty("Caller", MethodBase.GetCurrentMethod().Name);

				// The switch starts at Information and is then set straight away from the
				// settings.
				var logLevelSwitch = new LoggingLevelSwitch(LogEventLevel.Information);
				logLevelSwitch.MinimumLevel = ServiceSettings.LogLevel;

				if (console)
				{
					// The file sink rolls daily, limits each file to 1 GiB, keeps 31 files and
					// opens the file shared. The console sink also prints the Caller property.
					Log.Logger = new LoggerConfiguration()
						.MinimumLevel.ControlledBy(logLevelSwitch)
						.Enrich.WithCaller()
						.WriteTo.File(logfile, LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1024 * 1024 * 1024, null, false, true, null, RollingInterval.Day, false, 31, null, null)
						.WriteTo.Console(LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Caller} {Message:lj}{NewLine}{Exception}", null, null, null, AnsiConsoleTheme.Code)
						.CreateLogger();
				}
				else
				{
					Log.Logger = new LoggerConfiguration()
						.MinimumLevel.ControlledBy(logLevelSwitch)
						.Enrich.WithCaller()
						.WriteTo.File(logfile, LogEventLevel.Verbose, "{Timestamp:yyyy-MM-dd HH:mm:ss} [{Level:u3}] {Message:lj}{NewLine}{Exception}", null, 1024 * 1024 * 1024, null, false, true, null, RollingInterval.Day, false, 31, null, null)
						.CreateLogger();
				}
			}
		}

		/// <summary>
		/// The match is exact after trimming and case-sensitive, so "-M" does not match "-m".
		/// </summary>
		internal static bool HasArgumentValue(String argument1, String argument2, String[] args)
		{
			for (int i = 0; i < args.Length; i++)
			{
				if (args[i].Trim() == argument1 || args[i].Trim() == argument2) { return true; }
			}
			return false;
		}

		internal static string GetArgumentValue(String argument1, String argument2, String[] args)
		{
			// The loop stops one short of the end so args[i + 1] exists; a flag given as the last
			// argument returns null. Example: {"-l", " 'AB' "} gives "AB".
			for (int i = 0; i < (args.Length - 1); i++)
			{
				if (args[i].Trim() == argument1 || args[i].Trim() == argument2) { return args[i + 1].Trim().Replace("\"", "").Replace("'", ""); }
			}

			return null;
		}

		/// <summary>
		/// Returns false only if no key is set after the activation dialog. License validity is
		/// read separately through LicenseOk.
		/// </summary>
		internal static Boolean CheckActivation()
		{
			if (!Rennovia.Licensing.LicenseManager.IsKeySet())
			{
				Mice.Utility.UI.Dialog.Message("License", "This machine has not been activated.");

				// A license file at this path in common application data is deleted after a
				// notice.
				var licfile = System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonApplicationData), "MICE Toolkit", "license.dat");
				if (System.IO.File.Exists(licfile))
				{
					Mice.Utility.UI.Dialog.Message("License Changes", "If you are using an old license you are requiered to register for a new license account and license, if you have an old premium license please contact us so we can add a new premium license to your account.");
					try
					{
						System.IO.File.Delete(licfile);
					}
					catch { }
				}

				ActivateLicenseForm ab = new ActivateLicenseForm(null, null);
				// Cancelling activation ends the startup; the form is disposed on both outcomes.
				if (ab.ShowDialog() != System.Windows.Forms.DialogResult.OK)
				{
					Mice.Utility.UI.Dialog.Message("Error", "Not activated, closing.");

					ab.Dispose();

					return false;
				}
				else
				{
					ab.Dispose();
				}
			}

			if (Rennovia.Licensing.LicenseManager.IsKeySet())
			{
				Rennovia.Licensing.LicenseManager.CheckCryptlexLicenseActivation();

				// For HIPAA or training-mode licenses, the saved default layout is forced to
				// "Simplified".
				if (Rennovia.Licensing.LicenseManager.HasFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.HIPAA) || Rennovia.Licensing.LicenseManager.HasFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.TrainingMode))
				{
					ApplicationLayoutSettingsGlobal.DefaultLayout = "Simplified";
					ApplicationLayoutSettingsGlobal.Save();
				}
			}
			else
			{
				return false;
			}

			return true;
		}

		/// <summary>
		/// Walks the folder tree with files first and then subfolders, recursively. A failure on
		/// one file is reported in a dialog and the walk continues with the next.
		/// </summary>
		internal static void LoadPlugins(String path, Boolean allowed)
		{
			var foldersInPlugins = System.IO.Directory.GetDirectories(path);
			var filesInPlugins = System.IO.Directory.GetFiles(path, "*.dll");

			var pset = new PermissionSet(PermissionState.None);
			pset.AddPermission(new SecurityPermission(SecurityPermissionFlag.Execution));

			foreach (var pfile in filesInPlugins)
			{

				try
				{
					// Uses a substring test on the full path, so any path containing "Core.dll" is
					// skipped.
					if (pfile.Contains("Mice.Core.dll")==false && pfile.Contains("Core.dll") == false)
					{
						if (allowed)
						{
							Assembly.LoadFrom(pfile).PermissionSet.PermitOnly();
						}
						else
						{
							// Without permission, one dialog is shown for each eligible dll.
							Mice.Utility.UI.Dialog.Message("Plugins", "Can't load plugins in '" + pfile + "', a premium license of MICE Toolkit is required to use plugins. Please visit www.product-site.example for more information.");
						}
					}
				}
				catch (Exception exception)
				{
					Mice.Utility.UI.Dialog.Message("Error", "Failed to load plugin file '" + pfile + "'. " + exception.Message);
				}
			}

			foreach (var folderInPlugins in foldersInPlugins)
			{
				LoadPlugins(folderInPlugins,allowed);
			}
		}


		/// <summary>
		/// The step variable records progress, so the catch reports the last step reached along
		/// with the message and stack.
		/// </summary>
		internal static Boolean CheckEULAVersion(Boolean quiet)
		{
			int step = 100;
			try
			{
				var settings = new EulaSettings();

				step = 101;

				var versionString = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();

				step = 102;

				// The stored version is compared with the running assembly's version. A match
				// returns true without any UI, and in quiet mode a mismatch returns false.
				if (settings.EULAVersion != versionString)
				{
					if (quiet)
					{
						return false;
					}

					step = 103;

					//process the EULA if there is a one
					DisclaimerForm ab = new DisclaimerForm(false);

					step = 104;

					String font = "Arial";

					step = 105;

					float size = 12;

					step = 106;

					using (var testFont = new Font(font, size, FontStyle.Regular, GraphicsUnit.Pixel))
					{
						step = 107;

						// If Arial is not available, the created font reports another name, and
						// false is returned without showing the dialog.
						if (testFont != null && testFont.Name == font)
						{
							step = 108;
							if (ab.ShowDialog() != System.Windows.Forms.DialogResult.OK)
							{
								return false;
							}

							step = 109;
							// Saving the version means the dialog does not return until the
							// assembly version changes.
							settings.EULAVersion = versionString;

							step = 110;
							settings.Save();

							step = 111;
							return true;
						}
						else
						{
							step = 112;
							return false;
						}
					}
				}

				step = 113;
				return true;
			}
			catch (Exception ex)
			{
				Mice.Utility.UI.Dialog.Message("Error", "Code: " + step.ToString() + "\n\rMessage: " + ex.Message + "\n\rStack:" + ex.StackTrace);
				return false;
			}
		}

		/// <summary>
		/// Every process of this program opens the same mutex by this name; Main tests it to allow
		/// only one GUI instance.
		/// </summary>
		static Mutex mutex = new Mutex(true, "{9006f149-aa49-4b8e-ba69-383d955fa738}");
	}
}
