/*
 * Stores the Python interpreter and debugger paths, their arguments and three flags as static
 * properties, kept in pythonsettings.dat under the user's application data folder. The static
 * constructor runs before the class is first used. It creates the folder, then writes the defaults
 * if the file is missing or loads it if present. Save builds the XML in memory, with a MICE root
 * carrying version, culture and timestamp, then reparses it and writes it to disk. Load parses the
 * file and hands it to a private Load, which reads the Settings element under the culture recorded
 * in the file.
 */
using System;
using System.IO;
using System.Xml;

namespace Mice.Utility.Settings
{
    /// <summary>
    /// Python interpreter and debugger paths, arguments and flags, stored per user as XML.
    /// </summary>
    internal static class PythonSettings
    {
        /// <summary>
        /// An empty string means no interpreter is set. Save writes it as an empty element, and
        /// Load restores it as empty.
        /// </summary>
        public static string PythonInterpreter { get; set; } = "";
        public static string Arguments { get; set; } = "";

        public static string Debugger { get; set; } = "";
        public static string DebuggerArguments { get; set; } = "";

        public static bool UseExternalInterpreter { get; set; } = false;
        public static bool SaveDebuggerChanges { get; set; } = true;
        public static bool ContinueWhenClosed { get; set; } = true;

        public static string FileName { get; set; }

        static PythonSettings()
        {
            // create directories
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MICE Toolkit\");
            // FileName holds the folder path at this point, so the directory exists before
            // FileName is reassigned to the file inside it.
            if (!Directory.Exists(FileName))
                Directory.CreateDirectory(FileName);

            // file path
            FileName = Path.Combine(FileName, "pythonsettings.dat");
            //
            if (!System.IO.File.Exists(FileName))
            {
                // If this first-run Save throws, the exception escapes the static constructor and
                // the type cannot be used for the rest of the process.
                Save();
            }
            else
                Load();
        }

        public static void Save()
        {
            try
            {
                // create settings document
                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                // Writing into a StringBuilder and reparsing before doc.Save means a failure while
                // building the document leaves the existing file untouched.
                using (XmlWriter writer = System.Xml.XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteAttributeString("Version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    writer.WriteAttributeString("Culture", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                    writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("PythonInterpreter", PythonInterpreter);
                    writer.WriteElementString("Arguments", Arguments);
                    writer.WriteElementString("Debugger", Debugger);
                    writer.WriteElementString("DebuggerArguments", DebuggerArguments);
                    // bool.ToString writes "True" or "False", which bool.Parse in LoadSettings
                    // accepts when reading back.
                    writer.WriteElementString("UseExternalInterpreter", UseExternalInterpreter.ToString());
                    writer.WriteElementString("SaveDebuggerChanges", SaveDebuggerChanges.ToString());
                    writer.WriteElementString("ContinueWhenClosed", ContinueWhenClosed.ToString());
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                var textReader = new StringReader(sb.ToString());
                var doc = new XmlDocument();
                doc.Load(textReader);

                doc.Save(FileName);
            }
            catch
            {
                // Any failure is rethrown with only the path; the cause is not kept.
                throw new Exception("Error while saving " + FileName + ", make sure you can write to the application folder.");
            }
        }

        /// <summary>
        /// Returns false and rewrites the file from current values if it cannot be parsed.
        /// </summary>
        public static bool Load()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(FileName);
                // The private Load catches its own errors, so its result is ignored and a
                // malformed Settings section still returns true. Only a file that fails to parse
                // reaches the catch below.
                Load(doc);
                return true;
            }
            catch
            {
                // there is a problem with file, re-save
                Save();
                // If the re-save fails too, its exception propagates from here instead of false
                // being returned.
                return false;
            }
        }

        private static bool Load(XmlDocument doc)
        {
            System.Globalization.CultureInfo cultureInfo = System.Threading.Thread.CurrentThread.CurrentCulture;
            try
            {
                // A document without a MICE root gives null here, and the attribute access throws
                // into the catch, leaving every setting unchanged.
                var root = doc.SelectSingleNode("MICE");
                if (root.Attributes["Culture"] != null)
                {
                    // The saved culture is applied while reading and restored on every path.
                    System.Globalization.CultureInfo loadCulture = System.Globalization.CultureInfo.CreateSpecificCulture(root.Attributes["Culture"].Value);
                    System.Threading.Thread.CurrentThread.CurrentCulture = loadCulture;
                }
                // If there is no Settings element, node is null and the first indexer in
                // LoadSettings throws; the catch still restores the culture.
                LoadSettings(doc.SelectSingleNode("//Settings"));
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

        /// <summary>
        /// Elements are read independently, so a missing one keeps its current value. A bad boolean
        /// throws and stops the reads after it.
        /// </summary>
        private static void LoadSettings(XmlNode node)
        {
            // The strings are read before the booleans. For example, UseExternalInterpreter "yes"
            // throws at the parse below after all four strings are applied, and the two later
            // flags keep their current values.
            if (node["Arguments"] != null && node["Arguments"].InnerXml != null)
            {
                Arguments = node["Arguments"].InnerText;
            }
            if (node["PythonInterpreter"] != null && node["PythonInterpreter"].InnerXml != null)
            {
                PythonInterpreter = node["PythonInterpreter"].InnerText;
            }
            if (node["DebuggerArguments"] != null && node["DebuggerArguments"].InnerXml != null)
            {
                DebuggerArguments = node["DebuggerArguments"].InnerText;
            }
            if (node["Debugger"] != null && node["Debugger"].InnerXml != null)
            {
                Debugger = node["Debugger"].InnerText;
            }
            if (node["UseExternalInterpreter"] != null && node["UseExternalInterpreter"].InnerXml != null)
            {
                // An empty element has empty InnerXml, which bool.Parse rejects, so a blank flag
                // stops loading just like an invalid one.
                UseExternalInterpreter = bool.Parse(node["UseExternalInterpreter"].InnerXml);
            }
            if (node["SaveDebuggerChanges"] != null && node["SaveDebuggerChanges"].InnerXml != null)
            {
                SaveDebuggerChanges = bool.Parse(node["SaveDebuggerChanges"].InnerXml);
            }
            if (node["ContinueWhenClosed"] != null && node["ContinueWhenClosed"].InnerXml != null)
            {
                ContinueWhenClosed = bool.Parse(node["ContinueWhenClosed"].InnerXml);
            }
        }
    }
}
