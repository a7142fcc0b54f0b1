/*
 * Maps the type names that a plugin definition gives for its inputs, outputs and parameters onto
 * .NET types, and builds node connectors from them. Names are parsed case-insensitively into two
 * enums, one for data passed along connections and one for parameter values. Each enum value maps
 * to one runtime type, and an input or output setting becomes a NodeIO of that type.
 */
using System;
using Mice.Nodes;
using Mice.Types;

namespace Mice.Utility.Plugin
{
    class PluginHelper
    {
        public enum PluginIOTypeList
        {
            Bool,
            Double,
            String,
            DataTable,
            Image4DFloat,
            Image4DBool,
            Image4DVector,
            Image4DComplex
        };

        public enum PluginSettingsTypeList
        {
            Bool,
            Double,
            String,
            FileString,
            PathString,
            StringList
        };

        public static NodeIO GetIO(PluginInputSetting setting)
        {
            // Multiple raises MaxInputs to int.MaxValue and Optional lowers MinInputs to 0, so a
            // setting with both allows anywhere from zero to int.MaxValue connections.
            var node = new NodeIO(setting.Name, GetType(setting), null, 1, 1, true);
            if (setting.Multiple) node.MaxInputs = int.MaxValue;
            if (setting.Optional) node.MinInputs = 0;
            return node;
        }

        public static T ParseEnum<T>(string value)
        {
            // Matching ignores case, so "image4dfloat" parses as Image4DFloat. An unknown name
            // makes Enum.Parse throw. A numeric string such as "99" is accepted even beyond the
            // defined values.
            return (T)Enum.Parse(typeof(T), value, true);
        }

        public static PluginIOTypeList ParseIOType(string s)
        {
            return ParseEnum<PluginIOTypeList>(s);
        }

        public static PluginSettingsTypeList ParseSettingsType(string s)
        {
            return ParseEnum<PluginSettingsTypeList>(s);
        }

        public static NodeIO GetIO(PluginOutputSetting setting)
        {
            return new NodeIO(setting.Name, GetType(setting), null, 1, 1, false);
        }

        public static Type GetType(PluginInputSetting setting)
        {
            return GetType(setting.VarType);
        }

        public static Type GetType(PluginOutputSetting setting)
        {
            return GetType(setting.VarType);
        }

        public static Type GetType(PluginParameterSetting setting)
        {
            return GetType(setting.VarType);
        }

        /// <summary>
        /// Vector maps to Image4DVector3 and DataTable to DataCollection. A value outside the enum,
        /// which a parsed number can produce, throws.
        /// </summary>
        public static Type GetType(PluginIOTypeList t)
        {
            if (t == PluginIOTypeList.Bool) return typeof(bool);
            if (t == PluginIOTypeList.Double) return typeof(double);
            if (t == PluginIOTypeList.Image4DBool) return typeof(Image4DBool);
            if (t == PluginIOTypeList.Image4DComplex) return typeof(Image4DComplex);
            if (t == PluginIOTypeList.Image4DFloat) return typeof(Image4DFloat);
            if (t == PluginIOTypeList.Image4DVector) return typeof(Image4DVector3);
            if (t == PluginIOTypeList.String) return typeof(string);
            if (t == PluginIOTypeList.DataTable) return typeof(DataCollection);
            throw new Exception("Unknown IO type.");
        }

        public static Type GetType(PluginSettingsTypeList t)
        {
            if (t == PluginSettingsTypeList.Bool) return typeof(bool);
            // Double parameters map to PythonDouble, while the input/output Double above maps to
            // plain double.
            if (t == PluginSettingsTypeList.Double) return typeof(PythonDouble);
            if (t == PluginSettingsTypeList.String) return typeof(string);
            if (t == PluginSettingsTypeList.FileString) return typeof(FileString);
            if (t == PluginSettingsTypeList.PathString) return typeof(PathString);
            if (t == PluginSettingsTypeList.StringList) return typeof(StringList);
            throw new Exception("Unknown IO type.");
        }
    }


}
