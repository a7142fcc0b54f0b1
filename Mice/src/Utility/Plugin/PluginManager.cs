using Mice.Utility.IO;
using Mice.Utility.UI;
using Serilog;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// The plugin library: one "&lt;ID&gt;.plg" file per plugin in the plugin folder, loaded into
    /// PluginLibrary by ID.
    /// </summary>
    static class PluginManager
    {
        public static string PluginPath = Path.Combine(Folders.SettingsUserFolder, "plugins\\");

        public static Dictionary<string, PluginDefinition> PluginLibrary = new Dictionary<string, PluginDefinition>();

        /// <summary>
        /// Rebuilds the library from the plugin folder. A file that can't be read is skipped and
        /// logged; of two files with the same ID the first one read is kept.
        /// </summary>
        public static void LoadLibrary()
        {
            PluginLibrary.Clear();
            Directory.CreateDirectory(PluginPath);
            foreach (string file in Directory.GetFiles(PluginPath, "*.plg"))
            {
                try
                {
                    PluginDefinition definition = Load(file);
                    if (!PluginLibrary.ContainsKey(definition.ID))
                        PluginLibrary.Add(definition.ID, definition);
                }
                catch (Exception e)
                {
                    Log.Warning("Could not load plugin '" + file + "': " + e.Message);
                }
            }
        }

        /// <summary>
        /// Asks for .plg files and copies each into the library; a plugin with the same ID is
        /// replaced.
        /// </summary>
        public static void ImportPluginsFromDisks()
        {
            if (!Dialog.OpenFiles("plg", out List<FileInfo> files))
                return;

            foreach (FileInfo file in files)
            {
                try
                {
                    SavePlugin(Load(file.FullName));
                }
                catch (Exception e)
                {
                    Dialog.Message("Import Plugin", "Could not import plugin '" + file.Name + "'. " + e.Message);
                }
            }
        }

        public static void SavePlugin(PluginDefinition definition)
        {
            definition.Save(PluginPath, definition.ID + ".plg");
            PluginLibrary[definition.ID] = definition;
        }

        /// <summary>
        /// Removes the plugin's file and library entry; false if there is no such file or it can't
        /// be deleted.
        /// </summary>
        public static bool DeletePlugin(PluginDefinition definition)
        {
            string file = Path.Combine(PluginPath, definition.ID + ".plg");
            if (!File.Exists(file))
                return false;
            try
            {
                File.Delete(file);
            }
            catch (Exception)
            {
                return false;
            }
            PluginLibrary.Remove(definition.ID);
            return true;
        }

        private static PluginDefinition Load(string file)
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(file);
            return PluginDefinition.LoadXML(doc);
        }
    }
}
