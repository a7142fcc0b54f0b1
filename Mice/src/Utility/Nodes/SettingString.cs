/*
 * Converts settings objects to and from JSON with Newtonsoft.Json. ToSettings treats an empty
 * string as default settings by serializing new T() and deserializing that text, so the result
 * matches a fresh instance.
 */
using Newtonsoft.Json;
using Extreme.Numerics;
using Extreme.Statistics;
using Extreme.Mathematics;
using Microsoft.ML;
using Microsoft.ML.Data;
using Extreme.Mathematics.Curves;
using Mice.Utility.Plugin;
using Mice.Utility.Matlab;

namespace Mice.Utility.Nodes
{
    static class SettingString
    {
        public static string ToString<T>(T settings)
        {
            return JsonConvert.SerializeObject(settings);
        }
        public static T ToSettings<T>(string serializedSettings) where T : new()
        {
            if(serializedSettings == "")
            {
                serializedSettings = ToString(new T());
            }
            return JsonConvert.DeserializeObject<T>(serializedSettings);
        }

    }
}
