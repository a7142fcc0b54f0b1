/*
 * Converts Types.MetaData trees to and from XML. Reading loads a document from a path or a byte
 * array, expects a Metadata root holding a List element, and turns each child of that List into a
 * MetaNode through the recursive ReadXml. ReadXml sets the name and value type and, for leaves, a
 * parsed value. Writing goes the other way: GenerateXML emits the Metadata and List wrapper, and
 * WriteXml recurses over the nodes, choosing Item, Dictionary or List elements and writing type
 * names that ReadXml maps back. Write saves the result to a file after creating its directory.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Reflection;
using System.IO;
using Mice.Utility;
using System.Xml.Linq;
using System.Linq;
using System.Globalization;

namespace Mice.Utility.IO.MetaData
{
    static class MetaDataXML
    {
        public static Types.MetaData Read(string filename)
        {
            XDocument doc = XDocument.Load(filename);
            return ParseDocument(doc);
        }

        private static Types.MetaData ParseDocument(XDocument doc)
        {
            // Element returns null for a missing element, so a document without Metadata or its
            // List child fails with a NullReferenceException on the next line.
            XElement rootNode = doc.Element("Metadata").Element("List");
            List<Types.MetaNode> nodes = new List<Types.MetaNode>();
            foreach (XElement node in rootNode.Elements())
            {
                nodes.Add(ReadXml(node));
            }
            // A List with no children yields null rather than an empty MetaData, so callers must
            // handle null.
            if (nodes.Count > 0)
            {
                return new Types.MetaData(nodes.Count) { MetaNodes = nodes.ToArray() };
            }
            return null;
        }

        public static Types.MetaData Read(byte[] bytes)
        {
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                XDocument doc = XDocument.Load(stream);
                return ParseDocument(doc);
            }

          
        }
        public static bool Write(Types.MetaData metaData, string filename)
        {
            //check for directories
            FileInfo fi = new FileInfo(filename);
            // The target directory is created when absent so Save can write to a new path; the
            // method either returns true or throws, never returns false.
            if (!Directory.Exists(fi.Directory.FullName))
            {
                Directory.CreateDirectory(fi.Directory.FullName);
            }

            XmlDocument doc = GenerateXML(metaData);
            doc.Save(filename);
            return true;
        }

        private static Types.MetaNode ReadXml(XElement node)
        {
            Types.MetaNode metaNode = new Types.MetaNode();

            string type = string.Empty;
            if (node.HasAttributes)
            {
                if (node.Attribute("Name") != null)
                    metaNode.Name = node.Attribute("Name").Value;
                if (node.Attribute("Type") != null)
                {
                    // Type is matched case-insensitively. An unrecognised type leaves ValueType
                    // null, so the node gets no value.
                    type = node.Attribute("Type").Value.ToLower();

                    switch (type)
                    {
                        case "string":
                            metaNode.ValueType = typeof(string);
                            break;
                        case "double":
                            metaNode.ValueType = typeof(double);
                            break;
                        case "bool":
                        case "boolean":
                            metaNode.ValueType = typeof(bool);
                            break;
                        case "dictionary":
                            metaNode.ValueType = typeof(global::Dicom.DicomSequence);
                            break;
                    }
                }
            }


            // Elements with children are containers whose children are read recursively and whose
            // own text is ignored. A leaf gets a value only when its type was recognised, and a
            // dictionary leaf still gets null because GetValue has no case for it.
            if (node.HasElements)
            {
                foreach (XElement xmlNode in node.Elements())
                {
                    metaNode.Add(ReadXml(xmlNode));
                }
            }
            else if (metaNode.ValueType != null)
            {
                metaNode.Value = GetValue(type, node);
            }
           
            return metaNode;
        }

        public static XmlDocument GenerateXML(Types.MetaData metaData)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                using (MemoryStream memStm = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(memStm))
                    {

                        writer.WriteStartDocument();

                        writer.WriteStartElement("Metadata");
                        // Version comes from the executing assembly, and Timestamp comes from the
                        // local clock with seven fractional digits.
                        writer.WriteAttributeString("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                        writer.WriteStartElement("List");
                        writer.WriteAttributeString("Name", "Frames");
                        writer.WriteAttributeString("Type", "Dictionary");

                        foreach (Types.MetaNode metaNode in metaData.MetaNodes)
                        {
                            WriteXml(writer, metaNode);
                        }

                        writer.WriteEndElement(); //List
                        writer.WriteEndElement(); //Metadata
                        writer.WriteEndDocument();

                        // Flush pushes buffered output into the memory stream before the stream is
                        // rewound and loaded back as an XmlDocument.
                        writer.Flush();

                        memStm.Position = 0;
                        xmlDoc.Load(memStm);
                    }
                }
                return xmlDoc;

            }
            catch (Exception e)
            {
                // Any failure is rethrown as a plain Exception that carries only the original
                // message.
                throw new Exception(e.Message);
            }
        }
        private static object GetValue(string type, XElement node)
        {
            object metaValue = null;
            // A parse failure is swallowed and leaves the value null, as with a double element
            // containing "abc".
            try
            {

                switch (type)
                {
                    case "string":
                        metaValue = node.Value.ToString();
                        break;
                    case "double":
                        // The invariant culture keeps '.' as the decimal separator whatever the
                        // machine's locale, matching the culture-independent format
                        // XmlWriter.WriteValue uses for doubles.
                        metaValue = double.Parse(node.Value.ToString(), CultureInfo.InvariantCulture);
                        break;
                    case "bool":
                    case "boolean":
                        // Only "true", in any letter case, gives true; any other text, including
                        // "1", gives false.
                        metaValue = node.Value.ToString().ToLower() == "true" ? true : false;
                        break;
                }
            }
            catch
            {
            }
            return metaValue;
        }

        private static string RemoveInvalidXmlChars(string text)
        {
            // Keeps only characters that XmlConvert.IsXmlChar accepts. Control characters such as
            // U+0001 are dropped, and so are surrogate halves, so characters outside the Basic
            // Multilingual Plane are lost.
            var validXmlChars = text.Where(ch => XmlConvert.IsXmlChar(ch)).ToArray();
            return new string(validXmlChars);
        }
        private static bool IsValidXmlString(string text)
        {
            // Reports validity through the return value instead of letting the VerifyXmlChars
            // exception escape.
            try
            { XmlConvert.VerifyXmlChars(text); return true; }
            catch { return false; }
        }


        private static void WriteXml(XmlWriter writer, Types.MetaNode metaNode)
        {
            // A node without children becomes an Item element holding its value. A node with
            // children becomes a Dictionary when it has no ValueType and a List otherwise.
            if (metaNode.Nodes.Count == 0) //Node
            {
                writer.WriteStartElement("Item");
                writer.WriteAttributeString("Name", metaNode.Name);
                if (metaNode.ValueType != null)
                {
                    // ValueType.Name gives "String", "Double" or "Boolean". ReadXml recognises
                    // "string", "double" and "boolean", so these values survive a round trip.
                    writer.WriteAttributeString("Type", metaNode.ValueType.Name);
                }

                if (metaNode.Value != null)
                {
                    // Strings are sanitised because the writer rejects characters XML does not
                    // allow. Other types are formatted by XmlWriter in its own culture-independent
                    // way.
                    if (metaNode.ValueType == typeof(string))
                    {
                        writer.WriteValue(RemoveInvalidXmlChars(metaNode.Value.ToString()));
                    }
                    else
                    {
                        writer.WriteValue(metaNode.Value);
                    }
                }
                writer.WriteEndElement(); //Item
            }
            else
            {
                if (metaNode.ValueType == null)
                {
                    writer.WriteStartElement("Dictionary");
                    writer.WriteAttributeString("Name", metaNode.Name);
                    foreach (Types.MetaNode m in metaNode.Nodes)
                    {
                        WriteXml(writer, m);
                    }
                    writer.WriteEndElement();//Dictionary  
                }
                else
                {
                    writer.WriteStartElement("List");
                    writer.WriteAttributeString("Name", metaNode.Name);

                    string type = metaNode.ValueType.Name;
                    // DicomSequence is written as Dictionary, which ReadXml maps back to
                    // DicomSequence.
                    if (type == "DicomSequence")
                        type = "Dictionary";
                    writer.WriteAttributeString("Type", type);

                    foreach (Types.MetaNode m in metaNode.Nodes)
                    {
                        WriteXml(writer, m);
                    }
                    writer.WriteEndElement();//List
                }
            }
        }
    }
}
