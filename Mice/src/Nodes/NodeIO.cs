/*
 * Models one connector of a node, either an input or an output, with its connections, its value
 * and a ready flag. Links are stored on both sides: ConnectTo, Disconnect, DisconnectAll and
 * Dispose each update this object's ConnectedNodes and the peer's list together. Only outputs hold
 * a value. An input reads through its first connection with GetValue, or through all of them with
 * GetValues when it accepts several. An output is filled by SetValue and then marked with
 * SetReady, which requires the value to be set first, while Reset clears both; each of these
 * raises a Before and an After event around the change.
 */
using System;

using System.Collections.Generic;

using System.Drawing;
using System.Drawing.Imaging;
using Mice.Types;
using System.Linq.Expressions;
using System.Security.Policy;
using System.Xml;

namespace Mice.Nodes
{
    class NodeIO : IDisposable
    {
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        public event ChangedEventHandler BeforeValueChange;
        public event ChangedEventHandler AfterValueChange;

        public event ChangedEventHandler BeforeReset;
        public event ChangedEventHandler AfterReset;

        public event ChangedEventHandler BeforeReady;
        public event ChangedEventHandler AfterReady;

        public event ChangedEventHandler Disposing;


        public string Name;
        public string Title;
        public Rectangle BoundingBox;
        public bool IsSelected;
        public Node Parent;
        public Point Center;
        public List<NodeIO> ConnectedNodes;
        public string ID;
        public Bitmap IOBitmap;
        public Bitmap IOSelectedBitmap;

        public bool IsMultiInput;
        public bool IsOptional;
        public bool IsReady { get; private set; }
        public bool IsInput;
        public Type ValueType;

        /// <summary>
        /// Holds the output's data; typed access goes through GetIOValue, untyped access through
        /// the static raw getters.
        /// </summary>
        object Value;

        int maxInputs;
        /// <summary>
        /// Any value other than 1, including 0 or negative numbers, marks the connector as
        /// multi-input, which decides whether GetValue or GetValues may be used.
        /// </summary>
        public int MaxInputs
        {
            get { return maxInputs; }
            set 
            {
                if (value != 1)
                {
                    IsMultiInput = true;
                }
                else
                {
                    IsMultiInput = false;
                }

                maxInputs = value; 
            }
        }

        int minInputs;
        /// <summary>
        /// A minimum of 0 marks the connector optional; any other number makes it required.
        /// </summary>
        public int MinInputs
        {
            get { return minInputs; }
            set
            {
                if (value == 0)
                    IsOptional = true;
                else
                    IsOptional = false;

                minInputs = value; 
            }
        }

        public NodeIO(string name, Type type, Node parent, int minInputs, int maxInputs, bool isInput)
        {
            ID = Node.NewID();
            ConnectedNodes = new List<NodeIO>();
            BoundingBox = new Rectangle(0, 0, 10, 10);

            MinInputs = minInputs;
            MaxInputs = maxInputs;

            IsReady = false;

            // With the default 10×10 box at the origin the center is (5, 5); Offset later moves
            // both together.
            Center = new Point(BoundingBox.X + BoundingBox.Width / 2, BoundingBox.Y + BoundingBox.Height / 2);
            IOBitmap = new Bitmap(12, 12, PixelFormat.Format32bppPArgb);
            IOSelectedBitmap = new Bitmap(16, 16, PixelFormat.Format32bppPArgb);

            Parent = parent;
            Name = name;
            Title = name;

            MinInputs = minInputs;
            MaxInputs = maxInputs;

            ValueType = type;
            IsInput = isInput;
            
            
        }

        /// <summary>
        /// Disposing is raised first, while connections and bitmaps are still intact for the
        /// handlers.
        /// </summary>
        public void Dispose()
        {
            

            if (Disposing != null)
                Disposing.Invoke(this, EventArgs.Empty);

            if (IOBitmap != null)
                IOBitmap.Dispose();

            if (IOSelectedBitmap != null)
                IOSelectedBitmap.Dispose();

            // Removes this connector from each peer's list. When this is an output, each connected
            // input's parent node is invalidated so it recomputes without the lost data.
            foreach (NodeIO io in ConnectedNodes)
            {
                io.ConnectedNodes.Remove(this);

                if (IsInput == false)
                {
                    io.Parent.Invalidate();
                }
            }

            ConnectedNodes.Clear();
            Value = null;
            IsReady = false;
        }

        /// <summary>
        /// Connection requires identical value types; a subclass or a base type is rejected with an
        /// exception.
        /// </summary>
        public void ConnectTo(NodeIO io)
        {
            if (io.ValueType == ValueType)
            {
                ConnectedNodes.Add(io);
                io.ConnectedNodes.Add(this);
            }
            else
                throw new Exception("IO value type mismatch");
        }

        public bool CanConnectTo(NodeIO io)
        {
            return (io.ValueType == ValueType);
        }

        /// <summary>
        /// Throws unless the link is recorded on both sides.
        /// </summary>
        public void Disconnect(NodeIO io)
        {
            if (ConnectedNodes.Contains(io) && io.ConnectedNodes.Contains(this))
            {
                ConnectedNodes.Remove(io);
                io.ConnectedNodes.Remove(this);
            }
            else
                throw new Exception("Error when disconnecting IO");
        }

        /// <summary>
        /// Unlinks both sides as Dispose does, but without invalidating any node.
        /// </summary>
        public void DisconnectAll()
        {
            if (HasConnectedNodes())
            {
                foreach (NodeIO io in ConnectedNodes)
                {
                    io.ConnectedNodes.Remove(this);
                }
                ConnectedNodes.Clear();
            }
        }

        public bool HasConnectedNodes()
        {
            return ConnectedNodes.Count > 0 ? true : false;
        }

        /// <summary>
        /// The copy gets a fresh ID and the same type, parent and input limits, but no connections,
        /// value or event handlers.
        /// </summary>
        public NodeIO Clone(string newName)
        {
            NodeIO IO = new NodeIO(newName, ValueType, Parent, minInputs, maxInputs, IsInput);
            return IO;
        }

        public NodeIO Clone()
        {
            return Clone(Name);
        }


        public void SaveXML(XmlWriter writer)
        {
            //save IOs
            writer.WriteStartElement("IO");
            writer.WriteAttributeString("ID", ID.ToString());
            // Only the short type name is written, without its namespace.
            writer.WriteAttributeString("T", ValueType.Name);
            writer.WriteAttributeString("N", Name.ToString());
            writer.WriteAttributeString("MI", minInputs.ToString());
            writer.WriteAttributeString("MA", maxInputs.ToString());
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes one CN element per connection, with this connector as ID1 and the peer as ID2.
        /// </summary>
        public void SaveConnectionsXML(XmlWriter writer)
        {
            foreach (NodeIO io in ConnectedNodes)
            {
                //save connections
                writer.WriteStartElement("CN");
                writer.WriteAttributeString("ID1", ID.ToString());
                writer.WriteAttributeString("ID2", io.ID.ToString());
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// BoundingBox and Center are fields, so Offset changes the stored structs in place rather
        /// than copies of them.
        /// </summary>
        public void Offset(int x, int y)
        {
            BoundingBox.Offset(x, y);
            Center.Offset(x, y);
        }

        public bool IsType<T>()
        {
            return ValueType == typeof(T);
        }

        /// <summary>
        /// Compares only the direct base type, one level up.
        /// </summary>
        public bool IsBaseType<T>()
        {
            return ValueType.BaseType == typeof(T);
         
        }

        public bool IsHit(Point p)
        {
            return BoundingBox.Contains(p);
        }
        public bool IsHit(int x, int y)
        {
            return BoundingBox.Contains(x, y);
        }

        public override string ToString()
        {
            return Name;
        }

        public bool IsSameType(NodeIO io)
        {
            return ValueType == io.ValueType ? true : false;
        }


        /// <summary>
        /// Returns the peers' values in connection order; single-input connectors and connectors
        /// without connections throw.
        /// </summary>
        public List<T> GetValues<T>()
        {
            if (!IsMultiInput)
                throw new Exception("This IO only allows one input, use GetValue() instead.");

            if (ConnectedNodes.Count == 0)
                throw new Exception("Cant get value when IO has no connected nodes.");

            List<T> list = new List<T>();
            foreach (NodeIO io in ConnectedNodes)
            {
                list.Add(io.GetIOValue<T>());
            }

            return list;
        }

        /// <summary>
        /// An output returns its own value; an input returns the value of its first connected
        /// output.
        /// </summary>
        public T GetValue<T>()
        {
            if (IsMultiInput)
                throw new Exception("This IO allows multiple inputs, use GetValues() instead.");

            if (IsInput && ConnectedNodes.Count == 0)
                throw new Exception("Cant get value when IO has no connected nodes.");

            if (!IsInput)
            {
                
                return GetIOValue<T>();
            }

           return ConnectedNodes[0].GetIOValue<T>();
        }

        public bool IsNullValue()
        {
            return Value == null;
        }

        /// <summary>
        /// Accepts the exact type, its direct base type, or object as T. Value must be non-null
        /// here, since GetType on null throws NullReferenceException.
        /// </summary>
        T GetIOValue<T>()
        {
            if (Value.GetType() != typeof(T) && Value.GetType().BaseType != typeof(T) && typeof(T) != typeof(object))
                throw new Exception("Cant get value when IO has no connected nodes.");

            return (T)Value;
        }

        public void SetValue(object o)
        {
            // While the parent node is aborting, the call is ignored silently and no events fire.
            if (Parent.Aborting)
                return;

            if (IsInput)
                throw new Exception("The value of an input can't be set directly.");

            // The value must be exactly the declared type; a derived type is rejected.
            if (o.GetType() != ValueType)
                throw new Exception("This IO is of type " + ValueType.ToString() + " not " + o.GetType().ToString());

            if(BeforeValueChange != null)
                BeforeValueChange.Invoke(this, EventArgs.Empty);

            // Except on Repeater nodes, an output may not hold the same object instance that any
            // input of the same node reads, so each output needs a new instance. The comparison is
            // by reference, and an empty string is let through.
            if (Parent.NodeType != Node.NodeTypes.Repeater)
            {
                foreach (NodeIO input in Parent.Inputs.Values)
                {
                    foreach (NodeIO inputConnection in input.ConnectedNodes)
                    {
                        if (inputConnection.Value == o)
                        {
                            if (ValueType == typeof(string))
                            {
                                if ((o as string).Length > 0)
                                {
                                    throw new Exception("Reference exception when setting output value, cant set the object of an output to the object instance of an input. Create new instances for the output.");
                                }
                            }
                            else
                            {
                                throw new Exception("Reference exception when setting output value, cant set the object of an output to the object instance of an input. Create new instances for the output.");
                            }
                        }
                    }
                }
            }

            Value = o;

            if (AfterValueChange != null)
                AfterValueChange.Invoke(this, EventArgs.Empty);
        }
        

        public void Reset()
        {
            if (BeforeReset != null)
                BeforeReset.Invoke(this, EventArgs.Empty);

            Value = null;
            IsReady = false;

            if (AfterReset != null)
                AfterReset.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// SetValue must have stored a non-null value before this call, otherwise it throws.
        /// </summary>
        public void SetReady()
        {
            if (Value == null)
                throw new Exception("Output value null for output " + Name);

            if (BeforeReady != null)
                BeforeReady.Invoke(this, EventArgs.Empty);

            IsReady = true;

            if (AfterReady != null)
                AfterReady.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Skips all type checks and returns the first peer's value; with no connections the list
        /// indexer throws ArgumentOutOfRangeException.
        /// </summary>
        public static object GetRawConnectedValue(NodeIO io)
        {
            return io.ConnectedNodes[0].Value;
        }

        public static object GetRawValue(NodeIO io)
        {
            return io.Value;
        }

    }
}
