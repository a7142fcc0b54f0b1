/*
 * Records which EULA version the user accepted, stored DPAPI-protected in eula.dat in roaming
 * application data. Each instance reads the file on construction, or creates it with version 0.0
 * when it is absent.
 */
using System;
using System.IO;
using System.Text;

namespace Mice.Utility.Settings
{
    internal class EulaSettings
    {
        public string EULAVersion { get; set; }
        string fileName { get; set; }

        public EulaSettings()
        {
            // create directories
            fileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MICE Toolkit\");
            if (!Directory.Exists(fileName))
                Directory.CreateDirectory(fileName);

            // file path
            fileName = Path.Combine(fileName, "eula.dat");
            //
            EULAVersion = "0.0";
            // The version is set to 0.0 before this check, so a new file always records 0.0 until
            // the caller changes EULAVersion and calls Save.
            if (!File.Exists(fileName))
            {
                Save();
            }
            else
                Load();
        }

        public void Save()
        {
            byte[] data = CryptoHelper.ProtectUserMachine(CryptoHelper.GetBytes(EULAVersion));
            File.WriteAllBytes(fileName, data);
        }

        public void Load()
        {
            byte[] data = File.ReadAllBytes(fileName);
            // There is no try here. If unprotecting fails, null reaches GetString and its
            // exception propagates out of Load and so out of the constructor.
            EULAVersion = CryptoHelper.GetString(CryptoHelper.UnprotectUserMachine(data));
        }
    }
}
