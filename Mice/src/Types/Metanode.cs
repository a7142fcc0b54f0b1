using System;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Types
{
	/// <summary>
	/// Tree of named values; a child's key in its parent's dictionary is its Name at the time it
	/// was added, so renaming a child later does not rekey it.
	/// </summary>
	internal class MetaNode
    {
        /// <summary>
        /// Arbitrary data connected to this node
        /// </summary>
        private object nodeValue;

        private string name;

        /// <summary>
        /// This nodes parent
        /// </summary>
        public MetaNode Parent { get; private set; }

        /// <summary>
        /// Get the path starting from the root
        /// </summary>
        public string Path
        {
            // Segments are joined with '.', so a name that itself contains '.' gives a path that
            // the dotted lookups below cannot walk back.
            get
            {
                if (Parent != null)
                {
                    // Recurses up to the root on every call; a root created with the default
                    // constructor adds an empty leading segment, as in ".a.b".
                    return Parent.Path + '.' + Name;
                }
                else
                {
                    return Name;
                }
            }
        }

        /// <summary>
        /// Indexer for child nodes
        /// </summary>
        /// <param name="name"></param>
        /// <returns></returns>
        public MetaNode this[string name]
        {
            // Throws KeyNotFoundException for an unknown name, unlike the path lookups, which
            // throw a plain Exception with the missing segment.
            get => nodes[name];
        }

        /// <summary>
        /// Name of this node
        /// </summary>
        public string Name
        {
            get => name;

            // Trims surrounding whitespace, so " a " and "a" are the same key; a null name throws
            // here.
            set => name = value.Trim();
        }

        /// <summary>
        /// All child nodes
        /// </summary>
        public List<MetaNode> Nodes
        {
            // Returns a fresh list in dictionary order, so adding to or removing from it never
            // changes the tree.
            get { return nodes.Values.ToList(); }
        }

        /// <summary>
        /// Type of the node value, null if no value is set
        /// </summary>
        public Type ValueType { get; set; }

        /// <summary>
        /// Gets or sets the value.
        /// </summary>
        /// <value>
        /// The value.
        /// </value>
        public object Value
        {
            // ValueType is also publicly settable, so it can disagree with the stored value if set
            // directly; GetValues relies on it.
            get => nodeValue;

            set
            {
                if (value != null)
                {
                    // The runtime type is recorded, so a boxed int stays Int32 and is not matched
                    // by GetValue<double>.
                    ValueType = value.GetType();
                    nodeValue = value;
                }
                else
                {
                    ValueType = null;
                    nodeValue = null;
                }
            }
        }

        /// <summary>
        /// MetaNode dictionary of all child MetaNodes
        /// </summary>
        private Dictionary<string, MetaNode> nodes = new Dictionary<string, MetaNode>();

        /// <summary>
        /// Default constructor, creates a new MetaNode with empty name
        /// </summary>
        public MetaNode()
        {
            // An empty name is allowed; such a node's Path contributes an empty segment.
            Name = "";
        }

        /// <summary>
        /// Creates a new MetaNode with specified name
        /// </summary>
        /// <param name="name"></param>
        public MetaNode(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaNode"/> class.
        /// </summary>
        /// <param name="name">Name of this node</param>
        /// <param name="value">Possible node value</param>
        public MetaNode(string name, object value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="MetaNode"/> class.
        /// </summary>
        /// <param name="name">Name of this node</param>
        /// <param name="value">Possible node value</param>
        /// <param name="parent">Parent of this node</param>
        public MetaNode(string name, object value, MetaNode parent)
        {
            Name = name;
            Value = value;
            // Parent is set here but this constructor does not register the node in the parent's
            // children.
            Parent = parent;
        }

        /// <summary>
        /// Add child node with specific name, value and parent
        /// </summary>
        /// <param name="name">name of the metanode</param>
        /// <param name="value">value of the metanode</param>
        /// <param name="parent">parent of the new metanode</param>
        /// <returns>new metanode</returns>
        /// <exception cref="System.Exception">A node is already present with the same name</exception>
        private MetaNode Add(string name, object value, MetaNode parent)
        {
            //Create the node
            MetaNode m = new MetaNode(name, value, parent);

            //Add to directory if no other node has the same name
            if (!nodes.ContainsKey(m.Name))
            {
                // The key is the trimmed Name of the new node, which the duplicate check above
                // also uses.
                nodes.Add(m.Name, m);
            }
            else
            {
                throw new Exception("A node called '" + name + "' is already present");
            }

            return m;
        }

        /// <summary>
        /// Add new MetaNode child to this node with specified name
        /// </summary>
        /// <param name="name">name of the new child</param>
        /// <returns>reference to the new child node</returns>
        ///<exception cref="System.Exception">A node is already present with the same name</exception>
        public MetaNode Add(string name)
        {
            return Add(name, null, this);
        }

        /// <summary>
        /// Add new MetaNode child to this node with specified name, and value
        /// </summary>
        /// <param name="name">name of new child</param>
        /// <param name="value">value of the new child</param>
        /// <returns>reference to the new child node</returns>
        public MetaNode Add(string name, object value)
        {
            return Add(name, value, this);
        }

        /// <summary>
        /// Add existing node as child to this node
        /// </summary>
        /// <param name="node">node to add, has to have none existing name in this collection</param>
        /// <exception cref="System.Exception">A node is already present with the same name</exception>
        public void Add(MetaNode node)
        {
            if (!nodes.ContainsKey(node.Name))
            {
                // Parent is overwritten without removing the node from any previous parent, so the
                // node can be listed under two parents while Path follows only the last.
                node.Parent = this;
                nodes.Add(node.Name, node);
            }
            else
            {
                throw new Exception("A node called '" + node.Name + "' is already present");
            }
        }

        /// <summary>
        /// Get value along specified path, recursivly
        /// </summary>
        /// <param name="pathQueue">queued strings of nodes to descend into</param>
        /// <returns>value of the specified metanode</returns>
        protected string GetStringValue(Queue<string> pathQueue)
        {
            // Consumes the queue one segment per level; an empty path string still yields one
            // empty segment, so "" looks up a child named "".
            var s = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(s))
                {
                    return nodes[s].GetStringValue(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(s))
                {
                    // The last segment returns the child's text form, so a child without a value
                    // gives string.Empty instead of throwing.
                    return nodes[s].GetStringValue();
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
        }

        /// <summary>
        /// Get value along specified path, recursivly
        /// </summary>
        /// <param name="pathQueue">queued strings of nodes to descend into</param>
        /// <returns>value of the specified metanode</returns>
        /// <seealso cref="Mice.Types.MetaNode.GetValue{T}()"/>
        protected T GetValue<T>(Queue<string> pathQueue)
        {
            var s = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(s))
                {
                    return nodes[s].GetValue<T>(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(s))
                {
                    // Type checking happens only at the final node, in GetValue<T>().
                    return nodes[s].GetValue<T>();
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
        }

        /// <summary>
        /// Returns true if a node exists along specified path, recursivly
        /// </summary>
        /// <param name="pathQueue">queued strings of nodes to descend into</param>
        /// <returns>true if the specified metanode exists</returns>
        protected bool Contains(Queue<string> pathQueue)
        {
            var s = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(s))
                {
                    return nodes[s].Contains(pathQueue);
                }
                else
                {
                    return false;
                }
            }
            else
            {
                // Returns false instead of throwing for any missing segment, so it can guard the
                // throwing lookups.
                return nodes.ContainsKey(s);
            }
        }

        /// <summary>
        /// Get node along specified path, recursivly
        /// </summary>
        /// <param name="pathQueue">queued strings of nodes to descend into</param>
        /// <returns>the specified metanode</returns>
        protected MetaNode GetNode(Queue<string> pathQueue)
        {
            var s = pathQueue.Dequeue();
            if (pathQueue.Count > 0)
            {
                if (nodes.ContainsKey(s))
                {
                    return nodes[s].GetNode(pathQueue);
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
            else
            {
                if (nodes.ContainsKey(s))
                {
                    return nodes[s];
                }
                else
                {
                    throw new Exception("Can't find value '" + s + "'.");
                }
            }
        }

        /// <summary>
        /// Returns true if a child node with the specified path exists
        /// </summary>
        /// <param name="path"></param>
        /// <returns></returns>
        public bool Contains(string path)
        {
            // Segments are not trimmed here, so "a. b" looks for " b" and never matches a trimmed
            // name.
            return Contains(new Queue<string>(path.Split('.')));
        }

        /// <summary>
        /// Get child node along specified path, recursivly
        /// </summary>
        /// <param name="path">path of metanodes to descend into</param>
        /// <returns>the specified metanode</returns>
        public MetaNode GetNode(string path)
        {
            return GetNode(new Queue<string>(path.Split('.')));
        }

        /// <summary>
        /// Get string value along specified path, recursivly
        /// Will throw an exception if not found.
        /// </summary>
        /// <param name="path">path of metanodes to descend into</param>
        /// <returns>value of the specified metanode</returns>
        public string GetStringValue(string path)
        {
            return GetStringValue(new Queue<string>(path.Split('.')));
        }

        /// <summary>
        /// Get value along specified path, recursivly
        /// </summary>
        /// <param name="path">path of metanodes to descend into</param>
        /// <returns>value of the specified metanode</returns>
        public T GetValue<T>(string path)
        {
            return GetValue<T>(new Queue<string>(path.Split('.')));
        }

        /// <summary>
        /// Gets the node value as a specified type
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public T GetValue<T>()
        {
            // Accepts the exact type, its direct base type, or object; a deeper ancestor or an
            // interface is rejected even though the cast would work. A null Value throws
            // NullReferenceException here.
            if (Value.GetType() != typeof(T) && Value.GetType().BaseType != typeof(T) && typeof(T) != typeof(object))
            {
                throw new Exception("Value of node '" + Path + "' is not of type '" + typeof(T).Name + "'");
            }
            else
            {
                return (T)nodeValue;
            }
        }

        /// <summary>
        /// Gets the string of node value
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
        /// Get a list of values for the children nodes along the path
        /// </summary>
        /// <typeparam name="T">valuetype</typeparam>
        /// <param name="path">path along metanodes to descend into</param>
        /// <returns>list of values of type T from children</returns>
        public List<T> GetValues<T>(string path)
        {
            // Only the parent must exist; children whose ValueType differs from T are skipped, not
            // reported.
            return GetNode(new Queue<string>(path.Split('.'))).GetValues<T>();
        }

        /// <summary>
        /// Get a list of values for this nodes children
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <returns></returns>
        public List<T> GetValues<T>()
        {
            List<T> values = new List<T>();
            foreach (MetaNode m in nodes.Values)
            {
                // Exact type match only, stricter than GetValue<T>, so base-type values and
                // value-less children are left out.
                if (m.ValueType == typeof(T))
                {
                    values.Add(m.GetValue<T>());
                }
            }
            return values;
        }

        /// <summary>
        /// Remove child node with the specified name
        /// </summary>
        /// <param name="name">name of the node to remove</param>
        public void Remove(string name)
        {
            // Missing names are ignored; the removed child keeps its Parent reference.
            if (nodes.ContainsKey(name))
            {
                nodes.Remove(name);
            }
        }

        /// <summary>
        /// Create a deep copy of this node and all children MetaNodes
        /// </summary>
        /// <returns>Deep copy of this node</returns>
        public MetaNode Clone(MetaNode parent)
        {
            // Reuses the name only; the value is copied below after the children.
            var meta = new MetaNode(Name);
            meta.Parent = parent;
            foreach (var n in nodes)
            {
                // Recursion passes the new copy as parent, so Parent links in the copy point into
                // the copy and not into the source tree.
                meta.nodes.Add(n.Key, n.Value.Clone(meta));
            }
            // Copied directly, and kept on the copy even when an unsupported value throws below.
            meta.ValueType = this.ValueType;
            if (Value != null)
            {
                if (ValueType == typeof(string))
                {
                    // Only string, double and bool values are copied; any other non-null value
                    // makes the whole Clone throw, which lets a single odd leaf stop a deep copy.
                    meta.Value = this.Value.ToString();
                }
                else if (ValueType == typeof(double) || ValueType == typeof(bool))
                {
                    meta.Value = this.Value;
                }
                else
                {
                    if (ValueType != null)
                    {
                        throw new Exception("Metadata of type: " + ValueType.ToString() + " not supported");
                    }
                }
            }
            return meta;
        }

        /// <summary>
        /// Root copy: the result has no parent even when this node has one.
        /// </summary>
        public MetaNode Clone()
        {
            return Clone(null);
        }
    }
}
