/*
 * Holds the application's fixed folder paths and small file-system helpers. The paths are static
 * fields built once from the executable's folder and the shared and per-user application-data
 * folders. The work folders live under the per-user folder, and DeleteWorkFolders removes them
 * together. Shell, OpenFolder and DeleteFolder wrap process start and recursive deletion.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;

namespace Mice.Utility.IO
{
    internal static class Folders
    {
        /// <summary>
        /// Static fields initialise in text order, so this field and SettingsUserFolder must stay
        /// above the fields built from them, which would otherwise see null.
        /// </summary>
        public static string ApplicationFolder = new FileInfo(Assembly.GetExecutingAssembly().Location).Directory.FullName;
        public static string SettingsSharedFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MICE Toolkit\\");
        public static string SettingsUserFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MICE Toolkit" + Path.DirectorySeparatorChar);

        public static string PythonExe = ApplicationFolder + "\\External\\Python\\python.exe";
        public static string PythonHome = ApplicationFolder + "\\External\\Python\\";
        public static string PythonTemplates = ApplicationFolder + "\\External\\Python\\Templates\\";
        public static string PythonIncludeDirectory = ApplicationFolder + "\\External\\Python\\rennovia\\";

        // work folders
        public static string OpenFilesFolder       = SettingsUserFolder + "\\files\\";
        public static string ElastixWorkFolder     = Path.Combine(SettingsUserFolder, "elastix" + Path.DirectorySeparatorChar);
        public static string TransformixWorkFolder = Path.Combine(SettingsUserFolder, "transformix\\");
        public static string MatlabWorkFolder      = Path.Combine(SettingsUserFolder, "matlab\\");
        public static string PythonWorkFolder      = Path.Combine(SettingsUserFolder, "python\\");
        public static string TempWorkFolder        = Path.Combine(SettingsUserFolder, "temp\\");

        public static string QucikProcessFolder        = Path.Combine(ApplicationFolder, "Quick Process\\");
        public static string QucikProcessFolderUser    = Path.Combine(SettingsUserFolder, "Quick Process\\");
        public static string GroupLibFolder            = Path.Combine(SettingsUserFolder, "GroupLibrary\\");

        public static string LogPath   = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "MICE Toolkit\\logs\\");


        /// <summary>
        /// Missing parent folders are created too, since DirectoryInfo.Create builds the whole
        /// path; an existing folder is left as it is.
        /// </summary>
        public static void CreateIfMissing(string folder)
        {
            DirectoryInfo dirInfo = new DirectoryInfo(folder);
            if (!dirInfo.Exists)
                dirInfo.Create();
        }

        /// <summary>
        /// Each folder is removed with its contents, and folders that do not exist are skipped.
        /// </summary>
        public static void DeleteWorkFolders()
        {
            DeleteFolder(ElastixWorkFolder);
            DeleteFolder(TransformixWorkFolder);
            DeleteFolder(MatlabWorkFolder);
            DeleteFolder(PythonWorkFolder);
            DeleteFolder(TempWorkFolder);
            DeleteFolder(OpenFilesFolder);
        }

        /// <summary>
        /// What opens a path or a web link with the desktop's handler: the target itself on Windows,
        /// xdg-open with the target elsewhere (Mono's own shell start gives up before it runs xdg-open).
        /// </summary>
        public static ProcessStartInfo Shell(string target)
        {
            // The target is wrapped in quotes so that a path with spaces reaches xdg-open as one
            // argument.
            return Environment.OSVersion.Platform == PlatformID.Win32NT ? new ProcessStartInfo(target) : new ProcessStartInfo("xdg-open", "\"" + target + "\"");
        }

        /// <summary>
        /// The path is read as a file path, so the folder opened is its Directory: "C:\a\b\" opens
        /// b, while "C:\a\b" opens a. Nothing happens if that folder does not exist.
        /// </summary>
        public static void OpenFolder(string folder)
        {
            FileInfo fileInfo = new FileInfo(folder);

            if (fileInfo.Directory.Exists)
                Process.Start(Shell(fileInfo.Directory.FullName));

        }

        /// <summary>
        /// Deletion is tried up to 10 times, 20 ms apart, to ride out files that are briefly held
        /// open. If every attempt fails, the folder stays and no error reaches the caller.
        /// </summary>
        public static void DeleteFolder(string dir)
        {
            if (Directory.Exists(dir))
            {
                int count = 0;

                bool success = false;

                while (count < 10 && !success)
                {
                    try
                    {
                        Directory.Delete(dir, true);
                        success = true;
                    }
                    catch
                    {
                        Thread.Sleep(20);
                        count++;
                    }
                }
            }
        }
    }
}
