using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// A plugin: its scripts, ports, settings and descriptive fields. Stored as XML with the root
    /// element "Plugin" (attributes Name, ID, Version, Language, MenuPath, BackgroundColor),
    /// child elements Description and ToolTip, and the lists Inputs, Outputs, Settings, Authors,
    /// References and Scripts (elements "SC", attribute N the file name, text the code).
    /// </summary>
    class PluginDefinition
    {
        public enum PluginType
        {
            Python,
            Matlab
        }

        public string Name { get; set; } = "";
        public string Description { get; set; } = "";
        /// <summary>
        /// GUID text; saved processes find the plugin by it.
        /// </summary>
        public string ID { get; set; } = Guid.NewGuid().ToString();
        public string Version { get; set; } = "";
        /// <summary>
        /// Comma-separated submenus of the node menu, e.g. "Filters, Smoothing".
        /// </summary>
        public string MenuPath { get; set; } = "";
        public string ToolTip { get; set; } = "";
        public Color BackgroundColor { get; set; } = Color.FromArgb(70, 70, 70);
        public PluginType Language { get; set; } = PluginType.Python;
        /// <summary>
        /// File name to code; the main script is "main.py" or "main.m".
        /// </summary>
        public Dictionary<string, string> Scripts { get; set; } = new Dictionary<string, string>();
        public List<PluginInputSetting> Inputs { get; set; } = new List<PluginInputSetting>();
        public List<PluginOutputSetting> Outputs { get; set; } = new List<PluginOutputSetting>();
        public List<PluginParameterSetting> Settings { get; set; } = new List<PluginParameterSetting>();
        public List<PluginReferenceSetting> References { get; set; } = new List<PluginReferenceSetting>();
        public List<PluginAuthorSetting> Authors { get; set; } = new List<PluginAuthorSetting>();

        /// <summary>
        /// Reads a definition written by Save; a missing attribute or an unknown type name throws.
        /// </summary>
        public static PluginDefinition LoadXML(XmlDocument doc)
        {
            XmlElement root = doc.DocumentElement;
            var definition = new PluginDefinition()
            {
                Name = root.Attributes["Name"].Value,
                ID = root.Attributes["ID"].Value,
                Version = root.Attributes["Version"].Value,
                Language = (PluginType)Enum.Parse(typeof(PluginType), root.Attributes["Language"].Value, true),
                MenuPath = root.Attributes["MenuPath"].Value,
                BackgroundColor = ColorTranslator.FromHtml(root.Attributes["BackgroundColor"].Value),
                Description = root["Description"].InnerText,
                ToolTip = root["ToolTip"].InnerText
            };

            foreach (XmlNode node in root["Inputs"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.Inputs.Add(new PluginInputSetting(node));
            foreach (XmlNode node in root["Outputs"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.Outputs.Add(new PluginOutputSetting(node));
            foreach (XmlNode node in root["Settings"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.Settings.Add(new PluginParameterSetting(node));
            foreach (XmlNode node in root["Authors"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.Authors.Add(new PluginAuthorSetting(node));
            foreach (XmlNode node in root["References"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.References.Add(new PluginReferenceSetting(node));
            foreach (XmlNode node in root["Scripts"].ChildNodes)
                if (node.NodeType == XmlNodeType.Element) definition.Scripts.Add(node.Attributes["N"].Value, node.InnerText);

            return definition;
        }

        /// <summary>
        /// Writes the definition to the file name in the folder, creating the folder if needed.
        /// </summary>
        public void Save(string path, string name)
        {
            Directory.CreateDirectory(path);
            var settings = new XmlWriterSettings() { Indent = true, Encoding = new UTF8Encoding(false) };
            using (XmlWriter writer = XmlWriter.Create(Path.Combine(path, name), settings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("Plugin");
                writer.WriteAttributeString("Name", Name);
                writer.WriteAttributeString("ID", ID);
                writer.WriteAttributeString("Version", Version);
                writer.WriteAttributeString("Language", Language.ToString());
                writer.WriteAttributeString("MenuPath", MenuPath);
                writer.WriteAttributeString("BackgroundColor", ColorTranslator.ToHtml(BackgroundColor));
                writer.WriteElementString("Description", Description);
                writer.WriteElementString("ToolTip", ToolTip);

                writer.WriteStartElement("Inputs");
                foreach (var input in Inputs) input.WriteXML(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("Outputs");
                foreach (var output in Outputs) output.WriteXML(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("Settings");
                foreach (var setting in Settings) setting.WriteXML(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("Authors");
                foreach (var author in Authors) author.WriteXML(writer);
                writer.WriteEndElement();
                writer.WriteStartElement("References");
                foreach (var reference in References) reference.WriteXML(writer);
                writer.WriteEndElement();

                writer.WriteStartElement("Scripts");
                foreach (var script in Scripts)
                {
                    writer.WriteStartElement("SC");
                    writer.WriteAttributeString("N", script.Key);
                    // CDATA keeps the code readable in the file; a "]]>" inside it is split
                    // over two sections by the writer.
                    writer.WriteCData(script.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();

                writer.WriteEndElement();
                writer.WriteEndDocument();
            }
        }
    }
}
