/*
 * Stores a plugin author's name as a setting, loaded from and saved to an XML element whose "A"
 * attribute holds the name. GetListName shows it as "Author <name>", Clone copies only the name,
 * and both name lookups return null.
 */
using System.ComponentModel;
using System.Xml;

namespace Mice.Utility.Plugin
{
    class PluginAuthorSetting : PluginSetting
    {
        [Category("Author")]
        [Description("Author.")]
        public string Author { get; set; }

        public PluginAuthorSetting()
        {
            Author = "";
        }

        public PluginAuthorSetting(XmlNode node)
        {
            // Throws if the node has no "A" attribute, because the attribute indexer then yields
            // null.
            Author = node.Attributes["A"].Value.ToString();
        }
        public override string GetListName()
        {
            return "Author <" + Author + ">";
        }

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("AU");
            writer.WriteAttributeString("A", Author);
            writer.WriteEndElement();
        }

        public override object Clone()
        {
            return new PluginAuthorSetting(){ Author = this.Author};
        }

        public override string GetVariableName()
        {
            return null;
        }

        public override string GetName()
        {
            return null;
        }
    }
}
