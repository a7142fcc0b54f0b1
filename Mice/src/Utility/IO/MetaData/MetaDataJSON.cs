/*
 * Converts the metadata tree of an image to and from JSON. Writing walks the first frame's
 * MetaNode tree recursively: leaves become values, nodes without a ValueType become objects and
 * other nodes become arrays of their children's values. Reading fills frame 0 and then copies that
 * frame to every other frame, so all frames read from one file share the same tree.
 */
using Mice.Types;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.IO;
using System.Linq;

namespace Mice.Utility.IO.MetaData
{
    internal static class MetaDataJSON
    {
        #region Write json

        /// <summary>
        /// The cases are tested in this order, so a node with children counts as an array whenever
        /// its ValueType is set. Only the children's own values are written, so grandchildren of an
        /// array node are not saved.
        /// </summary>
        private static void WriteJSON(MetaNode metaNode, JObject jObj)
        {
            if (metaNode.Nodes.Count == 0)
            {
                //Terminating node
                jObj.Add(metaNode.Name, (new JValue(GetJSONValue(metaNode.Value))));
                return;
            }

            if (metaNode.ValueType == null)
            {
                //Key node
                JObject parent = new JObject();
                foreach (var childNode in metaNode.Nodes)
                {
                    WriteJSON(childNode, parent);
                }

                jObj.Add(metaNode.Name, parent);
                return;
            }

            JArray array = new JArray();

            foreach (var childNode in metaNode.Nodes)
            {
                array.Add((new JValue(GetJSONValue(childNode.Value))));
            }

            jObj.Add(metaNode.Name, array);
        }

        /// <summary>
        /// A null value has no type and passes through unchanged.
        /// </summary>
        private static object GetJSONValue(object value)
        {
            if (value?.GetType() == typeof(double))
            {
                double tmp = (double)value;
                // Whole doubles within the long range are written as integers, so 3.0 is saved as
                // 3; larger ones stay doubles.
                if (tmp % 1 == 0 && Math.Abs(tmp) < long.MaxValue)
                {
                    // The format writes all integer digits without an exponent, so the text parses
                    // as a long.
                    return long.Parse(tmp.ToString("0.##########"));
                }
            }
            return value;
        }

        /// <summary>
        /// Missing folders on the path are created first, and an existing file is overwritten.
        /// </summary>
        public static void Write(Mice.Types.MetaData metaData, string filename)
        {
            FileInfo fileInfo = new FileInfo(filename);

            if (!Directory.Exists(fileInfo.Directory.FullName))
                Directory.CreateDirectory(fileInfo.Directory.FullName);

            File.WriteAllText(filename, GenerateJSON(metaData).ToString());
        }

        #endregion

        /// <summary>
        /// Frame 0 is filled from the JSON, and each later frame gets a clone of it named by its
        /// 1-based position. For sizeT 3, frames 1 and 2 are named "2" and "3"; a sizeT of 1 skips
        /// the loop.
        /// </summary>
        public static Mice.Types.MetaData Read(string filename, int sizeT)
        {
            JObject jObject = JObject.Parse(File.ReadAllText(filename));

            Mice.Types.MetaData metaData = new Mice.Types.MetaData(sizeT);

            AddJsonInfo(metaData, jObject, 0);

            for(int f = 1; f < sizeT; f++)
            {
                metaData[f] = metaData[0].Clone();
                metaData[f].Name = (f + 1).ToString();
            }

            return metaData;
        }

        /// <summary>
        /// Only frame 0 is written, and the root node's own name is not saved, only its children.
        /// Any failure is rethrown as a plain Exception carrying just the message.
        /// </summary>
        public static JObject GenerateJSON(Mice.Types.MetaData metaData)
        {
            try
            {
                JObject jObj = new JObject();

                foreach (var metaNode in metaData.MetaNodes[0].Nodes)
                {
                    WriteJSON(metaNode, jObj);
                }

                return jObj;
            }
            catch (Exception e)
            {
                throw new Exception(e.Message);
            }
        }

        #region Read json

        internal static void AddJsonInfo(Mice.Types.MetaData metaData, JObject jObject, int frame)
        {
            foreach (var child in jObject.Children())
            {
                AddJsonProperty(child, metaData.MetaNodes[frame]);
            }
        }

        /// <summary>
        /// Objects, arrays and plain values are told apart by token type, and every value reached
        /// is stored on the node passed in.
        /// </summary>
        private static void AddJsonProperty(JToken token, MetaNode node)
        {
            if (token.Type == JTokenType.Property)
            {
                // An object value names its own node below; any other value gets a node named
                // after the property.
                JProperty property = (JProperty)token;
                if (property.Value.Type == JTokenType.Object)
                {
                    AddJsonProperty(property.Value, node);
                }
                else
                {
                    var newNode = new MetaNode(property.Name);
                    AddJsonProperty(property.Value, newNode);
                    node.Add(newNode);
                }
            }
            else if (token.Type == JTokenType.Object)
            {
                // the object is named, so use its name
                var newNode = new MetaNode(token.Parent is JProperty named ? named.Name : token.Path.Split('.').Last());
                foreach (var child in token.Children())
                {
                    AddJsonProperty(child, newNode);
                }
                node.Add(newNode);
            }
            else if (token.Type == JTokenType.Array)
            {
                int index = 1;
                foreach (var child in token.Children())
                {
                    // Array items become child nodes named "1", "2" and so on, in order.
                    MetaNode childNode = new MetaNode(index.ToString());
                    index++;
                    AddJsonProperty(child, childNode);

                    // The parent's ValueType is reset for every item, so the last item decides it.
                    // DateTime children make it string because their values are stored as text
                    // below. A non-null ValueType is what makes WriteJSON write the node back as
                    // an array; an empty array sets none and would be written as a leaf.
                    node.Add(childNode);

                    //Determine the value type of the node
                    if (childNode.ValueType == typeof(DateTime))
                    {
                        node.ValueType = typeof(string);
                    }
                    else
                        node.ValueType = childNode.ValueType;
                }
            }
            else
            {
                JValue valueToken = (JValue)((JValue)token).Value<JToken>();
                // A JSON null leaves node.Value untouched.
                if (valueToken.Value != null)
                {
                    // JSON integers arrive as Int64 and are stored as double, so a value written
                    // as 3 by GetJSONValue reads back as 3.0.
                    if (valueToken.Value.GetType() == typeof(Int64))
                    {
                        node.Value = Convert.ToDouble(valueToken.Value);
                    }
                    else if (valueToken.Value.GetType() == typeof(DateTime))
                    {
                        DateTime tmp = (DateTime)(valueToken.Value);
                        // Dates parsed by Json.NET are kept as text in the current culture's
                        // format.
                        node.Value = tmp.ToString();
                    }
                    else
                        node.Value = valueToken.Value;
                }
            }
        }

        #endregion
    }
}
