using System.ComponentModel;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// An output port of a plugin, stored as element "O" with attributes N (name), V (variable
    /// name) and T (type).
    /// </summary>
    class PluginOutputSetting : PluginSetting
    {
        [Category("Output")]
        [Description("Name of the output on the node.")]
        public string Name { get; set; }

        [Category("Output")]
        [Description("Name of the variable the script sets for this output.")]
        public string VariableName { get; set; }

        [Category("Output")]
        [Description("Data type of the output.")]
        public PluginHelper.PluginIOTypeList VarType { get; set; }

        public PluginOutputSetting()
        {
            Name = "Output";
            VariableName = "output";
            VarType = PluginHelper.PluginIOTypeList.Image4DFloat;
        }

        public PluginOutputSetting(XmlNode node)
        {
            Name = node.Attributes["N"].Value;
            VariableName = node.Attributes["V"].Value;
            VarType = PluginHelper.ParseIOType(node.Attributes["T"].Value);
        }

        public override string GetListName()
        {
            return Name + " <" + VarType + ">";
        }

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("O");
            writer.WriteAttributeString("N", Name);
            writer.WriteAttributeString("V", VariableName);
            writer.WriteAttributeString("T", VarType.ToString());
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
