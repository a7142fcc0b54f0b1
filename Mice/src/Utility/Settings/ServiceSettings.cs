/*
 * Holds the background service settings: the watched folders, the update interval and the log
 * options. They are stored as XML under the all-users application data folder, so every account
 * shares them. The static constructor creates the root and log folders, then writes the settings
 * file when it is missing or loads it otherwise. AddFolder, RemoveFolder and SetFolders change
 * only memory, so Save must be called to persist the changes. Load temporarily applies the culture
 * stored in the file so that numbers are read with the same culture that wrote them.
 */
using Serilog.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Mice.Utility.Settings
{
    internal static class ServiceSettings
    {
        /// <summary>
        /// This is a field, not a property, and the static constructor creates the folder at this
        /// path.
        /// </summary>
        public static string LogPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MICE Toolkit\logs\service");
        public static List<string> Folders { get; set; } = new List<string>();
        public static LogEventLevel LogLevel { get; set; } = LogEventLevel.Information;
        public static bool LogEnabled { get; set; } = true;
        /// <summary>
        /// Written with the current culture's integer format and parsed with int.Parse under the
        /// saved culture.
        /// </summary>
        public static int UpdateInterval { get; set; } = 5;

        public static string LogFileName { get; set; }

        static string FileName;

        static ServiceSettings()
        {
            // create directories
            string rootPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), @"MICE Toolkit\");
            if (!Directory.Exists(rootPath))
                Directory.CreateDirectory(rootPath);
            if (!Directory.Exists(LogPath))
                Directory.CreateDirectory(LogPath);
            // file path
            FileName = Path.Combine(rootPath, "service.settings.xml");
            LogFileName = Path.Combine(LogPath, "service-.txt");
            //
            if (!System.IO.File.Exists(FileName))
            {
                Save();
            }
            else
                Load();
        }

        /// <summary>
        /// The path is trimmed and lowercased before the checks, so "C:\Data " and "c:\data" count
        /// as one entry. Returns false for a folder that does not exist on disk as well as for a
        /// duplicate.
        /// </summary>
        public static bool AddFolder(string folder)
        {
            folder = folder.Trim().ToLower();
            if (Directory.Exists(folder) && !Folders.Contains(folder))
            {
                Folders.Add(folder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Uses the same trim and lowercase normalisation as AddFolder, so it only matches entries
        /// stored in that form. Only the first matching entry is removed.
        /// </summary>
        public static bool RemoveFolder(string folder)
        {
            folder = folder.Trim().ToLower();
            if (Folders.Contains(folder))
            {
                Folders.Remove(folder);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Stores the caller's list reference without normalising it, so later changes the caller
        /// makes to that list show up here.
        /// </summary>
        public static void SetFolders(List<string> folders) => Folders = folders;

        public static void Save()
        {
            try
            {
                // create settings document
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteAttributeString("Version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    writer.WriteAttributeString("Culture", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                    writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                    writer.WriteStartElement("ServiceSettings");
                    writer.WriteElementString("UpdateInterval", UpdateInterval.ToString());
                    // Entries are joined with ';'. For example, "c:\a" and "d:\b" are written as
                    // "c:\a;d:\b".
                    writer.WriteElementString("Folders", string.Join(";", Folders));
                    writer.WriteElementString("LogLevel", LogLevel.ToString());
                    writer.WriteElementString("LogEnabled", LogEnabled.ToString());
                    writer.WriteEndElement();

                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                var textReader = new StringReader(sb.ToString());
                var doc = new System.Xml.XmlDocument();
                doc.Load(textReader);

                doc.Save(FileName);
            }
            catch
            {
                throw new Exception("Error while saving " + FileName + ", make sure you can write to the application folder.");
            }
        }

        /// <summary>
        /// Returns true once the XML parses, whatever Load(XmlDocument) reports. A file that does
        /// not parse is rewritten from the values in memory.
        /// </summary>
        public static bool Load()
        {
            System.Xml.XmlDocument doc = new System.Xml.XmlDocument();
            try
            {
                doc.Load(FileName);
                Load(doc);
                return true;
            }
            catch
            {
                // there is a problem with the file, re-save
                Save();
                return false;
            }
        }

        /// <summary>
        /// Any exception while reading the values, such as a non-numeric UpdateInterval or a
        /// missing ServiceSettings node, returns false after the caller's culture is restored.
        /// Values assigned before the failure are kept.
        /// </summary>
        private static bool Load(System.Xml.XmlDocument doc)
        {
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                var root = doc.SelectSingleNode("MICE");
                if (root.Attributes["Culture"] != null)
                {
                    System.Globalization.CultureInfo loadCulture = System.Globalization.CultureInfo.CreateSpecificCulture(root.Attributes["Culture"].Value);
                    System.Threading.Thread.CurrentThread.CurrentCulture = loadCulture;
                }
                LoadSettings(doc.SelectSingleNode("//ServiceSettings"));
                //
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                return true;
            }
            catch
            {
                System.Threading.Thread.CurrentThread.CurrentCulture = cultureInfo;
                return false;
            }
        }

        private static void LoadSettings(System.Xml.XmlNode node)
        {
            if (node["UpdateInterval"] != null && node["UpdateInterval"].InnerXml != null)
            {
                // Parsed first, so if this throws, the folders, log level and enabled flag in the
                // file are not read.
                UpdateInterval = int.Parse(node["UpdateInterval"].InnerXml);
            }
            if (node["Folders"] != null && node["Folders"].InnerXml != null)
            {
                // Splitting "c:\a;;d:\b" gives three parts. The blank middle part is dropped and
                // the others are added exactly as stored, without trimming.
                var folders = node["Folders"].InnerText.Split(';').ToList();
                Folders = new List<string>();
                foreach (var f in folders)
                    if (f.Trim().Length > 0)
                        Folders.Add(f);
            }
            if (node["LogLevel"] != null && node["LogLevel"].InnerXml != null)
            {
                LogEventLevel level = LogEventLevel.Information;
                // An unrecognised name does not throw, so loading continues to LogEnabled. The
                // level then holds whatever TryParse leaves in its out parameter.
                Enum.TryParse(node["LogLevel"].InnerXml, out level);
                LogLevel = level;
            }
            if (node["LogEnabled"] != null && node["LogEnabled"].InnerXml != null)
            {
                // bool.Parse accepts the "True" and "False" that Save writes, in any letter case,
                // and throws on anything else.
                LogEnabled = bool.Parse(node["LogEnabled"].InnerXml);
            }
        }
    }
}
