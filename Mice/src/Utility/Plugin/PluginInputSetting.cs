using System.ComponentModel;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// An input port of a plugin, stored as element "I" with attributes N (name), V (variable
    /// name), T (type), M (multiple) and O (optional).
    /// </summary>
    class PluginInputSetting : PluginSetting
    {
        [Category("Input")]
        [Description("Name of the input on the node.")]
        public string Name { get; set; }

        [Category("Input")]
        [Description("Name of the variable that holds the input in the script.")]
        public string VariableName { get; set; }

        [Category("Input")]
        [Description("Data type of the input.")]
        public PluginHelper.PluginIOTypeList VarType { get; set; }

        [Category("Input")]
        [Description("Accepts any number of connections; the script gets a list.")]
        public bool Multiple { get; set; }

        [Category("Input")]
        [Description("The node may run without a connection to this input.")]
        public bool Optional { get; set; }

        public PluginInputSetting()
        {
            Name = "Input";
            VariableName = "input";
            VarType = PluginHelper.PluginIOTypeList.Image4DFloat;
        }

        public PluginInputSetting(XmlNode node)
        {
            Name = node.Attributes["N"].Value;
            VariableName = node.Attributes["V"].Value;
            VarType = PluginHelper.ParseIOType(node.Attributes["T"].Value);
            Multiple = bool.Parse(node.Attributes["M"].Value);
            Optional = bool.Parse(node.Attributes["O"].Value);
        }

        public override string GetListName()
        {
            return Name + " <" + VarType + ">";
        }

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("I");
            writer.WriteAttributeString("N", Name);
            writer.WriteAttributeString("V", VariableName);
            writer.WriteAttributeString("T", VarType.ToString());
            writer.WriteAttributeString("M", Multiple.ToString());
            writer.WriteAttributeString("O", Optional.ToString());
            writer.WriteEndElement();
        }

        public override object Clone()
        {
            return MemberwiseClone();
        }

        public override string GetVariableName()
        {
            return VariableName;
        }

        public override string GetName()
        {
            return Name;
        }
    }
}
