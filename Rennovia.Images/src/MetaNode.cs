using System;
using System.Collections.Generic;
using System.Linq;

namespace Rennovia.Images
{
    /// <summary>
    /// This is a 'tree' style structure that contains one or more parent nodes with names and values.
    /// </summary>
    internal class MetaNode
    {
        /// <summary>
        /// Parent node if this is a child / leaf node.
        /// </summary>
        public MetaNode Parent { get; private set; }
        /// <summary>
        /// Path to this node.
        /// </summary>
        public string Path
        {
            // Built recursively from the root on every read. A root made by the default
            // constructor has an empty name, so a child path such as "A.B" comes out as ".A.B".
            get
            {
                if (Parent != null)
                {
                    return Parent.Path + "." + Name;
                }
                else
                {
                    return Name;
                }
            }
        }
        /// <summary>
        /// Gets a subnode
        /// </summary>
        /// <param name="name">Name of the subnode.</param>
        public MetaNode this[string name]
        {
            get
            {
                // Throws KeyNotFoundException for a missing name. Only direct children are looked
                // up, and the name is not split on dots.
                return nodes[name];
            }
        }
        /// <summary>
        /// Contains a name of this node.
        /// </summary>
        private string name;
        /// <summary>
        /// Gets the name of this node.
        /// </summary>
        public string Name { get { return name; } set { name = value.Trim(); } }
        /// <summary>
        /// Storage for value of this node.
        /// </summary>
        private object nodeValue;
        /// <summary>
        /// Child nodes.
        /// </summary>
        private Dictionary<string, MetaNode> nodes = new Dictionary<string, MetaNode>();
        /// <summary>
        /// Gets the collection of child nodes.
        /// </summary>
        public List<MetaNode> Nodes { get { return nodes.Values.ToList(); } }
        /// <summary>
        /// Gets the value type of this node.
        /// </summary>
        public Type ValueType { get; private set; }
        /// <summary>
        /// Sets and gets the value of this node.
        /// </summary>
        public object Value
        {
            get { return nodeValue; }
            set
            {
                if (value != null)
                {
                    ValueType = value.GetType();
                }
                else
                {
                    ValueType = null;
                }
                nodeValue = value;
            }
        }

        /// <summary>
        /// Default constructor.
        /// </summary>
        public MetaNode()
        {
            Name = "";
        }

        /// <summary>
        /// Initializes a node with a name.
        /// </summary>
        /// <param name="name">Name of this node.</param>
        public MetaNode(string name)
        { Name = name; }

        /// <summary>
        /// Initializes a node with a name and a value.
        /// </summary>
        /// <param name="name">Name of the node.</param>
        /// <param name="value">Value of the node.</param>
        public MetaNode(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public MetaNode(string name, object value, MetaNode parent)
        {
            Name = name;
            Value = value;
            Parent = parent;
        }

        /// <summary>
        /// Adds a child node.
        /// </summary>
        /// <param name="name">Name of the childnode.</param>
        /// <param name="value"></param>
        /// <param name="parent"></param>
        /// <exception cref="Exception">Thrown if a node with name is already present in the tree.</exception>
        private MetaNode Add(string name, object value, MetaNode parent)
        {
            // The node is built before the name is checked, so a duplicate only wastes that node.
            // The dictionary keeps its existing entry.
            MetaNode node = new MetaNode(name, value, parent);
            // The key is the raw argument, but the node's Name is trimmed. With " A", the key
            // stays " A" while Path shows "A".
            if (!nodes.ContainsKey(name)) // Is a unique name
            {
                nodes.Add(name, node);
            }
            else // Is already present
            {
                throw new Exception("A node called '" + name + "' is already present");
            }
            return node;
        }

        /// <summary>
        /// Adds a child node
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MetaNode Add(string name)
        {
            return Add(name, null, this);
        }

        /// <summary>
        /// Adds a child node
        /// </summary>
        /// <param name="name"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        public MetaNode Add(string name, object value)
        {
            return Add(name, value, this);
        }

        /// <summary>
        /// Adds a child node
        /// </summary>
        /// <param name="node"></param>
        public void Add(MetaNode node)
        {
            // The key here is the already-trimmed Name. Parent is set only on success, so a
            // rejected node keeps its old parent.
            if (!nodes.ContainsKey(node.Name)) // Is a unique name
            {
                node.Parent = this;
                nodes.Add(node.Name, node);
            }
            else // Is already present
            {
                throw new Exception("A node called '" + node.Name + "' is already present");
            }
        }

        /// <summary>
        /// Returns the string value of the node at the given path
        /// </summary>
        /// <param name="pathQueue"></param>
        /// <returns></returns>
        protected string GetStringValue(Queue<string> pathQueue)
        {
            // The queue is consumed while descending, one segment per level. Each public path
            // entry point therefore builds a new queue.
            string name = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name].GetStringValue(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name].GetStringValue();
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
        }

        /// <summary>
        /// Returns the value of the node at the given path
        /// </summary>
        /// <param name="pathQueue"></param>
        /// <returns></returns>
        protected T GetValue<T>(Queue<string> pathQueue)
        {
            string name = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name].GetValue<T>(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name].GetValue<T>();
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
        }

        /// <summary>
        /// Returns whether a node exists at the given path
        /// </summary>
        /// <param name="pathQueue"></param>
        /// <returns></returns>
        protected bool Contains(Queue<string> pathQueue)
        {
            string name = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                // An absent segment at any depth yields false instead of throwing. This is what
                // lets callers probe before GetStringValue or GetValue, which throw.
                if (nodes.ContainsKey(name) && nodes[name].Contains(pathQueue))
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            else
            {
                return nodes.ContainsKey(name);
            }
        }

        /// <summary>
        /// Returns the node at the given path
        /// </summary>
        /// <param name="pathQueue"></param>
        /// <returns></returns>
        protected MetaNode GetNode(Queue<string> pathQueue)
        {
            string name = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name].GetNode(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(name))
                {
                    return nodes[name];
                }
                else
                {
                    throw new Exception("Can't find value '" + name + "'.");
                }
            }
        }

        public bool Contains(string path)
        {
            // Paths are split on '.', so a child whose name contains a dot is never reachable by
            // path. An empty path becomes a single empty segment.
            return Contains(new Queue<string>(path.Split('.')));
        }

        public MetaNode GetNode(string path)
        {
            return GetNode(new Queue<string>(path.Split('.')));
        }

        public string GetStringValue(string path)
        {
            return GetStringValue(new Queue<string>(path.Split('.')));
        }

        public T GetValue<T>(string path)
        {
            return GetValue<T>(new Queue<string>(path.Split('.')));
        }

        public T GetValue<T>()
        {
            // Accepts an exact type match, a direct base type (one level up only) or object.
            // Interfaces and deeper ancestors are rejected. A null Value throws
            // NullReferenceException here.
            if (Value.GetType() != typeof(T) && Value.GetType().BaseType != typeof(T) && typeof(T) != typeof(object))
            {
                throw new Exception("Value of node '" + Path + "' is not of type '" + typeof(T).Name + "'");
            }
            return (T)nodeValue;
        }

        /// <summary>
        /// Returns the value of this node as a string, or an empty string when it has no value.
        /// </summary>
        /// <returns></returns>
        public string GetStringValue()
        {
            if (nodeValue != null)
            {
                return nodeValue.ToString();
            }
            else
            {
                return string.Empty;
            }
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// from the given <paramref name="path"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="path"></param>
        /// <returns></returns>
        public List<T> GetValues<T>(string path)
        {
            return GetNode(new Queue<string>(path.Split('.'))).GetValues<T>();
        }

        /// <summary>
        /// Returns a collection of metadata values of type <typeparamref name="T"/>
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetValues<T>()
        {
            // Only direct children whose runtime type is exactly T are collected, so subclasses
            // and null values are skipped. The order follows the dictionary's enumeration.
            List<T> res = new List<T>();

            foreach (MetaNode node in nodes.Values)
            {
                if (node.ValueType == typeof(T))
                {
                    res.Add(node.GetValue<T>());
                }
            }
            return res;
        }

        /// <summary>
        /// Children are cloned before the value, and each clone gets the new node as its parent, so
        /// Path works on the copy. A string is copied through ToString, and the listed value types
        /// are copied as they are.
        /// </summary>
        public MetaNode Clone(MetaNode parent)
        {
            MetaNode clonedNode = new MetaNode(Name);
            clonedNode.Parent = parent;
            foreach (KeyValuePair<string, MetaNode> node in nodes)
            {
                clonedNode.nodes.Add(node.Key, node.Value.Clone(clonedNode));
            }
            clonedNode.ValueType = ValueType;
            if (ValueType == typeof(string))
            {
                clonedNode.Value = Value.ToString();
            }
            else if (ValueType == typeof(double) || ValueType == typeof(bool) || ValueType == typeof(DateTime))
            {
                clonedNode.Value = Value;
            }
            else if (ValueType != null)
            {
                // Any other non-null value type makes the whole clone fail, so storing such a
                // value in metadata breaks every Clone, CloneSingle and ImageMetaData(MetaNode)
                // call.
                throw new Exception("Metadata of type: " + ValueType.ToString() + " not supported");
            }

            return clonedNode;
        }

        public MetaNode Clone()
        {
            return Clone(null);
        }
    }
}
