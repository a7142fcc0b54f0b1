using Mice.Types;
using System.ComponentModel;
using System.Linq;
using System.Xml;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// A setting of a plugin, shown in the node's property grid and handed to the script. Stored
    /// as element "S" with attributes N (name), V (variable name), T (type), C (category),
    /// D (description) and DV (default value).
    /// </summary>
    class PluginParameterSetting : PluginSetting
    {
        [Category("Setting")]
        [Description("Name of the setting on the node.")]
        public string Name { get; set; }

        [Category("Setting")]
        [Description("Name of the variable that holds the setting in the script.")]
        public string VariableName { get; set; }

        [Category("Setting")]
        [Description("Data type of the setting.")]
        public PluginHelper.PluginSettingsTypeList VarType { get; set; }

        [Category("Setting")]
        [Description("Category the setting is listed under on the node.")]
        public string Category { get; set; }

        [Category("Setting")]
        [Description("Description of the setting on the node.")]
        public string Description { get; set; }

        [Category("Setting")]
        [Description("Default value. For a StringList, the comma-separated choices; the first one is selected.")]
        public string DefaultValue { get; set; }

        public PluginParameterSetting()
        {
            Name = "Setting";
            VariableName = "setting";
            VarType = PluginHelper.PluginSettingsTypeList.Double;
            Category = "Settings";
            Description = "";
            DefaultValue = "0";
        }

        public PluginParameterSetting(XmlNode node)
        {
            Name = node.Attributes["N"].Value;
            VariableName = node.Attributes["V"].Value;
            VarType = PluginHelper.ParseSettingsType(node.Attributes["T"].Value);
            Category = node.Attributes["C"].Value;
            Description = node.Attributes["D"].Value;
            DefaultValue = node.Attributes["DV"].Value;
        }

        /// <summary>
        /// The default as a value of the setting's type; a Double default that is not a number
        /// (nor "None") throws.
        /// </summary>
        public object GetDefaultValue()
        {
            switch (VarType)
            {
                case PluginHelper.PluginSettingsTypeList.Bool:
                    return bool.TryParse(DefaultValue.Trim(), out bool value) && value;
                case PluginHelper.PluginSettingsTypeList.Double:
                    return new PythonDouble(DefaultValue);
                case PluginHelper.PluginSettingsTypeList.FileString:
                    return new FileString(DefaultValue);
                case PluginHelper.PluginSettingsTypeList.PathString:
                    return new PathString(DefaultValue);
                case PluginHelper.PluginSettingsTypeList.StringList:
                    return new StringList(DefaultValue.Split(',').First().Trim(), DefaultValue);
                default:
                    return DefaultValue;
            }
        }

        public override string GetListName()
        {
            return Name + " <" + VarType + ">";
        }

        public void WriteXML(XmlWriter writer)
        {
            writer.WriteStartElement("S");
            writer.WriteAttributeString("N", Name);
            writer.WriteAttributeString("V", VariableName);
            writer.WriteAttributeString("T", VarType.ToString());
            writer.WriteAttributeString("C", Category);
            writer.WriteAttributeString("D", Description);
            writer.WriteAttributeString("DV", DefaultValue);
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
