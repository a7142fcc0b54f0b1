/*
 * Keeps the machine-wide default layout in an XML file in the shared settings folder, and its
 * DefaultLayout seeds the per-user CurrentLayout. Loading follows the same rules as the per-user
 * class: write the file when it is absent, read it otherwise, and rewrite it from memory when it
 * cannot be parsed. The difference is that the static constructor swallows every exception, so an
 * unwritable shared folder leaves the built-in default in place instead of breaking the type.
 */
using Mice.Utility.IO;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Mice.Utility.Settings
{
    internal static class ApplicationLayoutSettingsGlobal
    {
        /// <summary>
        /// Used when the shared file is absent or cannot be written. A successful Load replaces it.
        /// </summary>
        public static string DefaultLayout { get; set; } = "Advanced";

        public static string FileName { get; set; }

        static ApplicationLayoutSettingsGlobal()
        {
            // Save throws on any write failure, whether it is called directly or from Load's
            // fallback. That exception is absorbed here rather than escaping as a type
            // initialization failure.
            try
            {
                Folders.CreateIfMissing(Folders.SettingsSharedFolder);
                FileName = Path.Combine(Folders.SettingsSharedFolder, "layoutsettings.dat");
                if (!File.Exists(FileName))
                    Save();
                else
                    Load();
            }
            catch (Exception)
            {
                // keep the default values when the shared folder cannot be written
            }
        }

        public static void Save()
        {
            try
            {
                // create settings document
                StringBuilder sb = new StringBuilder();
                using (System.Xml.XmlWriter writer = System.Xml.XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteAttributeString("Version", System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    writer.WriteAttributeString("Culture", System.Threading.Thread.CurrentThread.CurrentCulture.Name);
                    writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("DefaultLayout", DefaultLayout);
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
                // This exception reaches callers of Save and Load, but it never escapes the static
                // constructor, which catches it.
                throw new Exception("Error while saving " + FileName + ", make sure you can write to the application folder.");
            }
        }

        /// <summary>
        /// A file that is not valid XML is overwritten with the current DefaultLayout. If that
        /// write also fails, the exception from Save propagates.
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
                // there is a problem with the file, re-save
                Save();
                return false;
            }
        }

        /// <summary>
        /// The thread culture is switched to the one recorded in the file and then restored on both
        /// the success and the failure path. A missing MICE root or Settings node throws inside the
        /// try and yields false.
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
            // An empty DefaultLayout element still replaces the value, with an empty string.
            if (node["DefaultLayout"] != null && node["DefaultLayout"].InnerText != null)
            {
                DefaultLayout = node["DefaultLayout"].InnerText;
            }
        }
    }
}
