/*
 * Generates C# source for a client API over the node types. Fixed support files are copied from
 * resources, each registered node gets one class filled in from a text template, and a shared
 * Types.cs declares the enums and IO classes those classes refer to. SaveAPI creates a default
 * instance of each node, and GenerateTemplate turns its inputs, outputs and settings into
 * properties, initializers and XML-writing code. Along the way GenerateTemplate adds every enum
 * type and IO type name it meets to two sets that SaveAPI writes out at the end. Clean, FilterType
 * and CleanVar turn names, types and values into valid C# text.
 */
#region

using Mice.Nodes;
using Mice.Utility.Painting;
using Mice.Properties;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Type = System.Type;

#endregion

namespace Mice.Utility.API
{
    internal class APIGenerator
    {
        /// <summary>
        /// Maps a .NET or project type name to the type written in generated property declarations;
        /// the project's string-like types all become string, so PathString gives string.
        /// </summary>
        static Dictionary<string, string> TypeDict = new Dictionary<string, string>();
        /// <summary>
        /// Lists the string-like project types, so that CleanVar renders their values as quoted
        /// literals instead of formatting them by their runtime type.
        /// </summary>
        static Dictionary<string, Type> TypeConversionDict = new Dictionary<string, Type>();

        /// <summary>
        /// Matches any character outside ASCII letters and digits; Clean deletes every match.
        /// </summary>
        static Regex rgx = new Regex("[^a-zA-Z0-9]");
        static PaintHelper paintHelper = new PaintHelper();

        static APIGenerator()
        {
            TypeDict.Add("Boolean", "bool");
            TypeDict.Add("Byte", "byte");
            TypeDict.Add("SByte", "sbyte");
            TypeDict.Add("Char", "char");
            TypeDict.Add("Decimal", "decimal");
            TypeDict.Add("Double", "double");
            TypeDict.Add("Single", "float");
            TypeDict.Add("Int32", "int");
            TypeDict.Add("UInt32", "uint");
            TypeDict.Add("Int64", "long");
            TypeDict.Add("UInt64", "ulong");
            TypeDict.Add("Object", "object");
            TypeDict.Add("Int16", "short");
            TypeDict.Add("UInt16", "ushort");
            TypeDict.Add("String", "string");
            TypeDict.Add("ElastixString", "string");
            TypeDict.Add("PathString", "string");
            TypeDict.Add("FileString", "string");
            TypeDict.Add("DataTableString", "string");
            TypeDict.Add("AdvancedTextString", "string");
            TypeDict.Add("DataConnection", "string");
            TypeDict.Add("MiceProcess", "string");
            TypeDict.Add("StringMappingTable", "string");
            TypeDict.Add("PythonString", "string");
            TypeDict.Add("MatlabString", "string");
            TypeDict.Add("DicomTagString", "string");
            TypeDict.Add("PythonDouble", "string");
            TypeDict.Add("ColorMap", "string");
            TypeDict.Add("VisualizationSettings", "string");
            TypeDict.Add("DateTime", "System.DateTime");
            TypeDict.Add("Type", "string");

            TypeConversionDict.Add("ElastixString", typeof(string));
            TypeConversionDict.Add("PathString", typeof(string));
            TypeConversionDict.Add("FileString", typeof(string));
            TypeConversionDict.Add("String", typeof(string));
            TypeConversionDict.Add("DataTableString", typeof(string));
            TypeConversionDict.Add("AdvancedTextString", typeof(string));
            TypeConversionDict.Add("DataConnection", typeof(string));
            TypeConversionDict.Add("MiceProcess", typeof(string));
            TypeConversionDict.Add("StringMappingTable", typeof(string));
            TypeConversionDict.Add("PythonString", typeof(string));
            TypeConversionDict.Add("MatlabString", typeof(string));
            TypeConversionDict.Add("DicomTagString", typeof(string));
            TypeConversionDict.Add("PythonDouble", typeof(string));
            TypeConversionDict.Add("ColorMap", typeof(string));
            TypeConversionDict.Add("VisualizationSettings", typeof(string));
            TypeConversionDict.Add("Type", typeof(string));
        }

        public static void SaveAPI(string path)
        {
            File.WriteAllText(Path.Combine(path, "Node.cs"), Resources.Node);
            File.WriteAllText(Path.Combine(path, "NodeIO.cs"), Resources.NodeIO);
            File.WriteAllText(Path.Combine(path, "NodeCollection.cs"), Resources.NodeCollection);
            // The MiceProcess resource has its MiceVersion placeholder replaced by this assembly's
            // version number.
            File.WriteAllText(Path.Combine(path, "MiceProcess.cs"), Resources.MiceProcess.Replace("MiceVersion", Assembly.GetExecutingAssembly().GetName().Version.ToString()));

            // Both sets collect across all nodes, so an enum or IO type used by several nodes is
            // declared in Types.cs once.
            var enumTypes = new HashSet<Type>();
            var ioTypes = new HashSet<string>();

            foreach (KeyValuePair<string, Type> pair in TypeDictionary.NodeDictionary)
            {
                // Each registered type is created through its parameterless constructor so that
                // its default inputs, outputs and settings can be read.
                var node = (Node)Activator.CreateInstance(pair.Value);
                File.WriteAllText(Path.Combine(path, pair.Key + ".cs"), GenerateTemplate(pair.Key, node, enumTypes, ioTypes));
            }

            string c = "using Alsalio.Mice.Nodes;\r\n\r\nnamespace Alsalio.Mice.Types\r\n{\r\n";
            var usedEnumNames = new HashSet<string>();
            // Enums are deduplicated by simple name, so enum types sharing a name across
            // namespaces yield only one declaration.
            foreach (Type type in enumTypes)
            {
                if (!usedEnumNames.Contains(type.Name))
                {
                    c += "    public enum " + type.Name + " { " + string.Join(", ", Enum.GetNames(type)) + " }\r\n";
                    usedEnumNames.Add(type.Name);
                }
            }
            foreach (string type in ioTypes)
            {
                // Each IO type becomes an empty subclass of NodeIO that passes the name and
                // connection limits to its base constructor.
                c += "    public class " + type + " : NodeIO { public " + type + "(string name, int minConnections = 1, int maxConnections = int.MaxValue) : base(name, minConnections, maxConnections) { } }\r\n";
            }
            c += "}";
            File.WriteAllText(Path.Combine(path, "Types.cs"), c);
        }

        private static string GenerateTemplate(string name, Node node, HashSet<Type> enumTypes, HashSet<string> ioTypes)
        {
            // Placeholders are plain substrings replaced wherever they occur, so words like
            // ClassName or NodeWidth may appear in the template only as placeholders.
            string template = Resources.NodeTemplate;
            template = template.Replace("ClassName", name);
            template = template.Replace("NodeDescription", node.ToolTip);
            // UpdateBounds runs first because the two size placeholders are filled from
            // BoundingBox.
            paintHelper.UpdateBounds(node);

            template = template.Replace("NodeWidth", node.BoundingBox.Width.ToString());
            template = template.Replace("NodeHeight", node.BoundingBox.Height.ToString());
            template = template.Replace("NodeVrsn", node.NodeVersion);

            template = template.Replace("FInputs", string.Join(";", node.InputAttributes));

            // The property names taken so far in this node.
            var names = new HashSet<string>();

            string inputs = "";
            string initInputs = "";
            string setInputsFromXML = "";
            // The generated constructor keeps the raw connection name while the property uses the
            // cleaned one, so a connection "2D Size" is stored in property _2DSize.
            foreach (NodeIO connection in node.Inputs.Values)
            {
                string conName = Clean(connection.Name, names, "Input");
                // The IO type name is IO plus the simple name of the value type, e.g. IOString for
                // a string value; SaveAPI later declares one class per distinct name.
                string ioType = "IO" + connection.ValueType.Name;
                if (!ioTypes.Contains(ioType))
                {
                    ioTypes.Add(ioType);
                }

                inputs += "        /// <summary>\r\n";
                inputs += "        /// Input of type: " + connection.ValueType.Name + "\r\n";
                inputs += "        /// </summary>\r\n";
                inputs += "        public " + ioType + " " + conName + " { get; set; }\r\n";

                initInputs += "            " + conName + " = new " + ioType + "(\"" + connection.Name + "\");\r\n";
                initInputs += "            " + conName + ".MaxConnections = " + connection.MaxInputs + ";\r\n";
                initInputs += "            " + conName + ".MinConnections = " + connection.MinInputs + ";\r\n";

                setInputsFromXML += "            " + conName + ".AppendXML(inputs);\r\n";

            }

            // The longer //INPUTSAPPENDXML and //INPUTSINIT placeholders are replaced before
            // //INPUTS, which is a prefix of both and would otherwise break them; outputs and
            // settings follow the same order.
            template = template.Replace("//INPUTSAPPENDXML", setInputsFromXML);
            template = template.Replace("//INPUTSINIT", initInputs);
            template = template.Replace("//INPUTS", inputs);

            string outputs = "";
            string initOutputs = "";
            string setOutputsFromXML = "";
            string setOutputsConnections = "";
            foreach (NodeIO connection in node.Outputs.Values)
            {
                string conName = Clean(connection.Name, names, "Output");
                string ioType = "IO" + connection.ValueType.Name;
                if (!ioTypes.Contains(ioType))
                {
                    ioTypes.Add(ioType);
                }

                outputs += "        /// <summary>\r\n";
                outputs += "        /// Output of type: " + connection.ValueType.Name + "\r\n";
                outputs += "        /// </summary>\r\n";
                outputs += "        public " + ioType + " " + conName + " { get; set; }\r\n";

                initOutputs += "            " + conName + " = new " + ioType + "(\"" + connection.Name + "\");\r\n";
                initOutputs += "            " + conName + ".MaxConnections = " + connection.MaxInputs + ";\r\n";
                initOutputs += "            " + conName + ".MinConnections = " + connection.MinInputs + ";\r\n";

                setOutputsFromXML += "            " + conName + ".AppendXML(outputs);\r\n";
                // Only outputs emit connection-writing code; inputs contribute XML alone.
                setOutputsConnections += "            " + conName + ".AppendConnections(connections);\r\n";
            }

            template = template.Replace("//OUTPUTSAPPENDCONNECTIONS", setOutputsConnections);
            template = template.Replace("//OUTPUTSAPPENDXML", setOutputsFromXML);
            template = template.Replace("//OUTPUTSINIT", initOutputs);
            template = template.Replace("//OUTPUTS", outputs);

            string settings = "";
            string initSettings = "";
            string setSettingsFromXML = "";
            int counter = 0;
            // Nodes with a non-empty settings collection export those settings; otherwise every
            // property of the node not marked read-only is exported.
            if (node.Settings.Count > 0)
            {
                foreach (NodeSetting setting in node.Settings.GetProperties())
                {
                    string settingName = Clean(setting.Name, names, "Setting");
                    string settingValue = CleanVar(setting.Value, setting.Type.Name);

                    settings += "        /// <summary>\r\n";
                    // Line breaks in the description are removed so the generated doc comment
                    // stays on one line.
                    settings += "        /// [" + setting.DisplayName + "] " + setting.Description.Replace("\r", "").Replace("\n", " ") + "\r\n";
                    settings += "        /// </summary>\r\n";
                    settings += "        public " + FilterType(setting.Type.Name) + " " + settingName + " { get; set; }\r\n";

                    if (setting.Type.IsEnum)
                    {
                        if (!enumTypes.Contains(setting.Type))
                        {
                            enumTypes.Add(setting.Type);
                        }
                        // An enum value renders as its bare member name, so it is qualified with
                        // the enum's name to form valid C#, as in TypeName.Member.
                        settingValue = setting.Type.Name + "." + settingValue;
                    }

                    initSettings += "            " + settingName + " = " + settingValue + ";\r\n";
                    // counter gives each setting a distinct local name in the generated code:
                    // setting0, setting1 and so on.
                    string newElementName = "setting" + counter;
                    setSettingsFromXML += "            XElement " + newElementName + " = new XElement(\"SN\");\r\n";
                    // The XML holds the setting's raw name in attribute N and the property's
                    // ToString in V.
                    setSettingsFromXML += "            " + newElementName + ".Add(new XAttribute(\"N\", \"" + setting.Name + "\"));\r\n";
                    setSettingsFromXML += "            " + newElementName + ".Add(new XAttribute(\"V\", " + settingName + ".ToString()));\r\n";
                    setSettingsFromXML += "            settings.Add(" + newElementName + ");\r\n";
                    counter++;
                }
            }
            else 
            {
                foreach (PropertyDescriptor description in TypeDescriptor.GetProperties(node))
                {
                    // TypeDescriptor supplies ReadOnlyAttribute.No when a property carries no such
                    // attribute, so unmarked properties are included.
                    if (description.Attributes[typeof (ReadOnlyAttribute)].Equals(ReadOnlyAttribute.No))
                    {
                        string settingName = Clean(description.Name, names, "Setting");
                        string settingValue = CleanVar(description.GetValue(node), description.PropertyType.Name);

                        // A null current value yields no literal, so that property is left out of
                        // the generated class entirely.
                        if (settingValue != null)
                        {
                            settings += "        /// <summary>\r\n";
                            settings += "        /// " + description.DisplayName + ": " + description.Description.Replace("\r", "").Replace("\n", " ") + "\r\n";
                            settings += "        /// </summary>\r\n";
                            settings += "        public " + FilterType(description.PropertyType.Name) + " " + settingName +
                                        " { get; set; }\r\n";

                            if (description.PropertyType.IsEnum)
                            {
                                if (!enumTypes.Contains(description.PropertyType))
                                {
                                    enumTypes.Add(description.PropertyType);
                                }
                                settingValue = description.PropertyType.Name + "." + settingValue;
                            }

                            initSettings += "            " + settingName + " = " + settingValue + ";\r\n";

                            // Same SN element with N and V attributes as in the settings branch,
                            // built in one expression.
                            setSettingsFromXML += "            settings.Add(new XElement(\"SN\", new XAttribute(\"N\", \"" + description.Name + "\"), new XAttribute(\"V\", " + settingName + ".ToString())));\r\n";
                            counter++;
                        }
                    }
                }
            }

            template = template.Replace("//SETTINGSAPPENDXML", setSettingsFromXML);
            template = template.Replace("//SETTINGSINIT", initSettings);
            template = template.Replace("//SETTINGS", settings);

            return template;
        }

        private static string FilterType(string type)
        {
            // Unknown names pass through unchanged, so enum and IO types keep their own names;
            // Int32 gives int and DateTime gives System.DateTime.
            if (TypeDict.ContainsKey(type))
            {
                return TypeDict[type];
            }

            return type;
        }

        /// <summary>
        /// Removes non-alphanumerics and prefixes "_" when the result starts with a digit, so "2D
        /// Size" becomes "_2DSize". A name already in use gets kind added until it is new, so an
        /// output named like the input "Image" becomes "ImageOutput". An empty result is not handled.
        /// </summary>
        private static string Clean(string s, HashSet<string> used, string kind)
        {
            string cleaned = rgx.Replace(s, "");

            if (Regex.IsMatch(cleaned, @"^\d"))
            {
                cleaned = "_" + cleaned;
            }

            while (!used.Add(cleaned))
            {
                cleaned += kind;
            }

            return cleaned;
        }

        /// <summary>
        /// Returns C# source text for value to be used as an initializer, or null for a null value;
        /// a typeName listed in TypeConversionDict decides the format, otherwise the runtime type
        /// does.
        /// </summary>
        private static string CleanVar(object value, string typeName)
        {
            if (value == null)
            {
                return null;
            }

            var type = value.GetType();

            Type type_conv = type;
            if (TypeConversionDict.ContainsKey(typeName))
            {
                type_conv = TypeConversionDict[typeName];
            }

            // Booleans print as True or False, so they are lowercased to the C# keywords.
            if (type_conv == typeof(bool))
            {
                return value.ToString().ToLower();
            }
            if (type_conv == typeof(string))
            {
                // Paths become verbatim literals in which only quotes need doubling, so
                // C:\dir\file is written as @"C:\dir\file".
                if (type == typeof(PathString) || type == typeof(FileString))
                {
                    return "@\"" + (value.ToString() ?? "").Replace("\"", "\"\"") + "\"";
                }
                // Other strings have backslashes and quotes escaped, so a\b"c becomes "a\\b\"c".
                return "\"" + (value.ToString() ?? "").Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
            }
            if (type_conv == typeof(DateTime))
            {
                // The stored DateTime is not kept; the generated code takes the time at which it
                // runs.
                return "System.DateTime.Now";
            }
            if (type_conv == typeof(Single))
            {
                // Any infinite value is written as float.PositiveInfinity; finite values get an f
                // suffix, so 1.5 becomes 1.5f.
                if (Single.IsInfinity((Single)value))
                {
                    return "float.PositiveInfinity";
                }
                // Formatting uses the invariant culture, so the decimal separator is always a
                // point.
                return ((Single)value).ToString(CultureInfo.InvariantCulture) + "f";
            }
            if (type_conv == typeof(double))
            {
                if (Double.IsInfinity((double)value))
                {
                    return "double.PositiveInfinity";
                }
                // Doubles carry no suffix, so 0.25 gives 0.25 and a whole value such as 2 gives 2.
                return ((double)value).ToString(CultureInfo.InvariantCulture);
            }

            // Remaining values such as integers and enum members use ToString, so 3 gives 3.
            return value.ToString();
        }
    }
}
