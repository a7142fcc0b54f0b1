/*
 * Persists the connection list for the current user as a DPAPI-protected file. Save serialises the
 * DataConnectionManager to text and protects it with the user scope and then the machine scope.
 * Load reverses those steps and rebuilds the manager. If the file is absent or cannot be restored,
 * the static constructor writes the current, initially empty, manager over it.
 */
using Mice.Utility.DataManagement;
using System;
using System.IO;

namespace Mice.Utility.Settings
{
    internal static class ConnectionSettings
    {
        public static DataConnectionManager ConnectionManager { get; set; } = new DataConnectionManager();


        static string fileName { get; set; }

        static ConnectionSettings()
        {
            // create directories
            string rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MICE Toolkit\");
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);

            // file path
            fileName = Path.Combine(rootPath, "connections.dat");
            //
            if (!File.Exists(fileName))
            {
                Save();
            }
            else if (!Load())
            {
                Save();
            }
        }
        
        public static void Save()
        {
            string text = ConnectionManager.ToString();
            // The text becomes two bytes per char before protection. If protection fails,
            // CryptoHelper returns null and WriteAllBytes throws.
            byte[] data = CryptoHelper.ProtectUserMachine(CryptoHelper.GetBytes(text));
            File.WriteAllBytes(fileName, data);
        }
        
        public static bool Load()
        {
            try
            {
                byte[] data = File.ReadAllBytes(fileName);
                // Unprotecting runs in reverse order, machine scope first. A failure at any step
                // leaves ConnectionManager unchanged and returns false.
                ConnectionManager = new DataConnectionManager(CryptoHelper.GetString(CryptoHelper.UnprotectUserMachine(data)));
                return true;
            }
            catch
            {
            }
            return false;
        }
    }
}
