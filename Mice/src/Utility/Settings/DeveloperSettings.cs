/*
 * Holds the MkDocs project directory used by developer tooling and persists it as XML in the
 * user's roaming application data. The static constructor creates the folder, then writes the file
 * when it is missing or loads it otherwise. Load rewrites the file from the current value when it
 * cannot be parsed. Load(XmlDocument) briefly switches the thread culture to the one stored in the
 * file. Save and Load both use the FileName set by the constructor.
 */
using System;
using System.IO;
using System.Xml;

namespace Mice.Utility.Settings
{
    internal static class DeveloperSettings
    {
        /// <summary>
        /// The default under the Personal folder applies until a saved file supplies another path.
        /// Path.Combine with one argument returns it unchanged.
        /// </summary>
        public static string MkDocsProjectDirectory { get; set; } = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"GitHub\docs\rennovia\"));

        public static string FileName { get; set; }

        static DeveloperSettings()
        {
            // create directories
            FileName = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"MICE Toolkit\");
            if (!Directory.Exists(FileName))
                Directory.CreateDirectory(FileName);

            // file path
            FileName = Path.Combine(FileName, "developersettings.dat");
            //
            if (!System.IO.File.Exists(FileName))
            {
                // Not wrapped in a try, so a write failure here or in Load's fallback makes the
                // type unusable through a TypeInitializationException.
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
                using (XmlWriter writer = System.Xml.XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteAttributeString("Version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    writer.WriteAttributeString("Culture", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                    writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("MkDocsProjectDirectory", MkDocsProjectDirectory);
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
                // The underlying exception is dropped, and only the file name appears in the
                // message.
                throw new Exception("Error while saving " + FileName + ", make sure you can write to the application folder.");
            }
        }

        /// <summary>
        /// Returns true as soon as the XML parses, regardless of what Load(XmlDocument) reports. A
        /// parse failure overwrites the file with the current value.
        /// </summary>
        public static bool Load()
        {
            XmlDocument doc = new XmlDocument();
            try
            {
                doc.Load(FileName);
                Load(doc);
                return true;
            }
            catch
            {
                // there is a problem with file, re-save
                Save();
                return false;
            }
        }

        /// <summary>
        /// A missing MICE root or Settings node, or an unknown culture name, throws inside the try.
        /// In each case the method returns false and the caller's culture is restored.
        /// </summary>
        private static bool Load(XmlDocument doc)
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

        private static void LoadSettings(XmlNode node)
        {
            // The check uses InnerXml but the value is taken from InnerText, so escaped characters
            // in the path come back unescaped. An empty element yields an empty path.
            if (node["MkDocsProjectDirectory"] != null && node["MkDocsProjectDirectory"].InnerXml != null)
            {
                MkDocsProjectDirectory = node["MkDocsProjectDirectory"].InnerText;
            }
        }
    }
}
