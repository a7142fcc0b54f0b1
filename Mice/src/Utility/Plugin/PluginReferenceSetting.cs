using System.ComponentModel;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// A literature reference of a plugin, stored as element "R" with attribute R; it is not a
    /// variable, so the name methods return null.
    /// </summary>
    class PluginReferenceSetting : PluginSetting
    {
        [Category("Reference")]
        [Description("Reference.")]
        public string Reference { get; set; }

        public PluginReferenceSetting()
        {
            Reference = "";
        }

        public PluginReferenceSetting(XmlNode node)
        {
            Reference = node.Attributes["R"].Value;
        }

        public override string GetListName()
        {
            return "Reference <" + Reference + ">";
        }

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("R");
            writer.WriteAttributeString("R", Reference);
            writer.WriteEndElement();
        }

        public override object Clone()
        {
            return new PluginReferenceSetting() { Reference = this.Reference };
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
