/*
 * Builds lookup tables once per process by scanning every type in each assembly loaded when the
 * class is first used. The static constructor registers concrete node types with generated
 * tooltips, note types, and IO color descriptors keyed by the IO type they describe. GenerateXML
 * then instantiates each registered type and has it write its own description into an in-memory
 * XML document under a root stamped with version and time. WriteNodeDescriptions saves that
 * document to a file.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Reflection;
using System.Xml;
using DevExpress.Utils;
using System.Windows.Forms;
using Mice.Nodes;
using Mice.Notes;
using Mice.Utility.UI;

namespace Mice.Types
{
    // Create a dictionary of nodes for quick reference while run-time

    internal static class TypeDictionary
    {
        /// <summary>
        /// Bitmap variants kept per node type in NodeBitmapDictionary.
        /// </summary>
        public struct BitmapDefinition
        {
            public Bitmap BitmapDropShadow { get; set; }
            public Bitmap BitmapSelected { get; set; }
            public Bitmap BitmapBase { get; set; }
            public Bitmap BitmapSimple { get; set; }
            public Bitmap BitmapMicroIcon { get; set; }
            public Bitmap BitmapValueOperator { get; set; }
            public Bitmap BitmapValue { get; set; }
        }

        public static Dictionary<Type, BitmapDefinition> NodeBitmapDictionary =
            new Dictionary<Type, BitmapDefinition>();

        /// <summary>
        /// Keyed by the short type name, so two registered types with the same Name in different
        /// namespaces make Add throw during the scan.
        /// </summary>
        public static Dictionary<string, Type> NodeDictionary = new Dictionary<string, Type>();
        public static Dictionary<string, Type> IoDictionary = new Dictionary<string, Type>();
        public static Dictionary<Type, Color> IoColorDict = new Dictionary<Type, Color>();
        /// <summary>
        /// Descriptor maps are keyed by the descriptor's IOType, both as a Type and by its Name.
        /// </summary>
        public static Dictionary<Type, NodeIOColorDescriptor> IoDescriptorDict = new Dictionary<Type, NodeIOColorDescriptor>();
        public static Dictionary<string, Color> IoColorDictString = new Dictionary<string, Color>();
        public static Dictionary<Type, SuperToolTip> ToolTipDictionary = new Dictionary<Type, SuperToolTip>();

        public static XmlDocument GenerateXML()
        {
            try
            {
                XmlDocument nodedescriptor = new XmlDocument();
                using (MemoryStream m = new MemoryStream())
                {
                    using (XmlWriter writer = XmlWriter.Create(m))
                    {
                        // Write the Processing Instruction node.
                        writer.WriteStartDocument();

                        //Write root element
                        writer.WriteStartElement("MICE");// Start the root
                        writer.WriteAttributeString("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                        writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));

                        // Write Nodes
                        writer.WriteStartElement("Nodes");
                        // Each registered type is created through its parameterless constructor so
                        // the instance can write its own description.
                        foreach (Type T in TypeDictionary.NodeDictionary.Values)
                        {
                            Node n = (Node)Activator.CreateInstance(T);
                            n.WriteNodeInfo(writer);
                        }
                        writer.WriteEndElement();

                        //End of MICE
                        writer.WriteEndElement();// Close the root

                        writer.WriteEndDocument();
                        // XmlWriter buffers its output, so it must be flushed before the stream is
                        // read back.
                        writer.Flush();

                        // load the m to the document
                        m.Position = 0;
                        nodedescriptor.Load(m);
                    }
                }
                return nodedescriptor;
            }
            catch (Exception e)
            {
                // Only the message of the original exception is carried into the new one.
                throw new Exception(e.Message);
            }
        }

        public static void WriteNodeDescriptions(string filename)
        {
            GenerateXML().Save(filename);
        }

        static TypeDictionary()
        {
            // Assemblies loaded after the class is first used are never scanned.
            foreach (var a in AppDomain.CurrentDomain.GetAssemblies())
                foreach (var T in a.GetTypes())
                {
                    // Each concrete Node subclass is constructed once only to generate its
                    // tooltip, then disposed.
                    if (T.IsSubclassOf(typeof(Node)) && !T.IsAbstract)
                    {
                        NodeDictionary.Add(T.Name, T);

                        Node n = (Node)Activator.CreateInstance(T);

                        ToolTipDictionary.Add(T, Mice.Utility.UI.ToolTipHelper.GenerateNodeToolTip(n));

                        n.Dispose();
                    }
                    else if (T.BaseType == typeof(Note)) //Notes have to be detected differently
                    {
                        // Notes are matched only as direct subclasses through BaseType, so a class
                        // deriving from a Note subclass is not registered.
                        NodeDictionary.Add(T.Name, T);
                    }

                    // Checked separately from the branches above. A repeated IOType makes these
                    // Add calls throw, and an exception here leaves the whole class unusable.
                    if (T.BaseType == typeof(NodeIOColorDescriptor))
                    {
                        NodeIOColorDescriptor IO = (NodeIOColorDescriptor)Activator.CreateInstance(T);

                        IoColorDict.Add(IO.IOType, IO.IOColor);
                        IoDescriptorDict.Add(IO.IOType, IO);
                        IoColorDictString.Add(IO.IOType.Name, IO.IOColor);
                        IoDictionary.Add(IO.IOType.Name, IO.IOType);
                    }
                }
        }
    }
}
