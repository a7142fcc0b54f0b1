/*
 * Keeps the per-user layout choice in an XML file under the user settings folder, loaded once when
 * the class is first used. The static constructor writes the file from the current values when it
 * is absent and reads it otherwise. When the file cannot be parsed, Load calls Save, so a damaged
 * file is replaced by the values in memory. Save and Load share the FileName set by the
 * constructor.
 */
using Mice.Utility.IO;
using System;
using System.IO;
using System.Text;
using System.Xml;

namespace Mice.Utility.Settings
{
    internal static class ApplicationLayoutSettings
    {
        /// <summary>
        /// Static initializers run before the static constructor, so this first takes the shared
        /// default, which also triggers the shared class's own loading. Only then can the user file
        /// replace it.
        /// </summary>
        public static string CurrentLayout { get; set; } = ApplicationLayoutSettingsGlobal.DefaultLayout;

        public static string FileName { get; set; }

        /// <summary>
        /// Nothing here catches exceptions. A Save failure reached directly or through Load's
        /// fallback therefore surfaces as a TypeInitializationException on first use of the class.
        /// </summary>
        static ApplicationLayoutSettings()
        {
            Folders.CreateIfMissing(Folders.SettingsUserFolder);
            FileName = Path.Combine(Folders.SettingsUserFolder, "layoutsettings.dat");
            if (!File.Exists(FileName))
                Save();
            else
                Load();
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
                    writer.WriteElementString("CurrentLayout", CurrentLayout);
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
                // The underlying exception is discarded, so callers see only this message and not
                // the cause.
                throw new Exception("Error while saving " + FileName + ", make sure you can write to the application folder.");
            }
        }

        /// <summary>
        /// Returns true once the file parses as XML. The bool from Load(XmlDocument) is not
        /// consulted, so a file without a MICE root or Settings node still yields true.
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
        /// A missing root or Settings node throws a NullReferenceException inside the try, and an
        /// unknown culture name makes CreateSpecificCulture throw. Either way the caller's culture
        /// is restored and CurrentLayout keeps its prior value.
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
            // An absent element keeps the current value, while an empty element sets it to an
            // empty string.
            if (node["CurrentLayout"] != null && node["CurrentLayout"].InnerText != null)
            {
                CurrentLayout = node["CurrentLayout"].InnerText;
            }
        }
    }
}
