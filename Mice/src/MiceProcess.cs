/*
 * Holds a graph of processing nodes and notes, runs it on background threads, and saves, loads and
 * converts it as XML. Evaluate starts each idle node whose inputs are ready on its own thread and
 * polls those threads. Each time one ends, it rescans for newly ready nodes. Nodes flagged
 * RunSingle run one at a time, and only when nothing else is pending. GenerateXML and Load form a
 * round trip through a MICE document made of Settings, Nodes, Connections and Notes; that round
 * trip also backs Clone, the compressed Base64 string form and the file format written by Save. A
 * document whose root Version attribute differs from the running assembly is rewritten in place by
 * UpdateXML before any node is built. Group creation validates a selection, clones it with its
 * internal links and wraps the clones in a NodeGroup that holds its own MiceProcess.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;
using System.Diagnostics;
using System.Xml;
using System.IO.Compression;
using System.IO;
using System.Reflection;
using Mice.Types;
using Mice.Nodes;
using System.ComponentModel;

namespace Mice
{
    /// <summary>
    /// The converter and the Category, Browsable and Description attributes on the properties shape
    /// how a property grid shows a process. The five public properties are also the values written
    /// to the Settings element of the XML.
    /// </summary>
    [TypeConverter(typeof(MiceProcessConverter))]
    class MiceProcess : ICloneable, IDisposable
    {
        /// <summary>
        /// Each constructed process gets a fresh Guid. Load overwrites it with the Settings ID when
        /// that parses, so Clone and reloaded files keep the original ID. ReadOnly only blocks
        /// editing in the property grid.
        /// </summary>
        [Category("Settings")]
        [Browsable(true)]
        [ReadOnly(true)]
        [Description("Uniqe ID of the process.")]
        public Guid ID { get; set; }

        [Category("Settings")]
        [Browsable(true)]
        [Description("Name of the process.")]
        public string Name { get; set; }

        [Category("Settings")]
        [Browsable(true)]
        [Description("Process description.")]
        public AdvancedTextString Description { get; set; }

        /// <summary>
        /// Backing field for Version. The setter trims, so " 1.2 " is stored as "1.2".
        /// </summary>
        string version = "";

        [Category("Settings")]
        [Browsable(true)]
        [Description("Process version.")]
        public string Version { get { return version; } set { version = value.Trim(); } }

        /// <summary>
        /// Decides only which format Save writes. Load recognises gzip from the file's first bytes,
        /// so a file loads the same way whatever this flag says.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Compress File")]
        [Browsable(true)]
        [Description("If set the file will be compressed when saving.")]
        public bool Compress { get; set; }

        /// <summary>
        /// Evaluated, serialised and grouped in list order. Load and LoadFast replace the whole
        /// list rather than adding to it.
        /// </summary>
        public List<Node> Nodes;
        public List<Notes.Note> Notes;
        /// <summary>
        /// Set by Run before the worker thread starts and cleared as the last step of Evaluate.
        /// While it is true, further Run calls do nothing.
        /// </summary>
        public bool Evaluating;
        /// <summary>
        /// Polled by Evaluate's loop. Once it is true, no finished thread triggers new work, every
        /// node is told to Abort, and the loop ends when no node reports Running.
        /// </summary>
        public bool Aborting;
        /// <summary>
        /// Reset at the start of Evaluate and set only when an abort has completed, so it tells
        /// whether the last evaluation ended by abort.
        /// </summary>
        public bool Aborted;
        /// <summary>
        /// Set by Load when any node was replaced by a NodeDummy placeholder.
        /// </summary>
        public bool LoadError;
        /// <summary>
        /// Set by Load when the root Version attribute differed from the running assembly version
        /// and UpdateXML rewrote the document.
        /// </summary>
        public bool OlderVersion;
        /// <summary>
        /// When true, each rescan in Evaluate passes every non-leaf node not yet collected to
        /// GarbageCollect.
        /// </summary>
        public bool MemoryEfficientEvaluation = false;

        /// <summary>
        /// Relays the nodes' own NodeEvent. In this class only Evaluate attaches ProcessNodeEvent
        /// to the nodes, so events reach subscribers from the first run onward.
        /// </summary>
        public event Node.NodeEventHandler NodeEvent;

        /// <summary>
        /// Description is set from an empty string through AdvancedTextString's conversion, and
        /// Version goes through the trimming setter. Nodes and Notes start empty, so the counting
        /// helpers work on a fresh process.
        /// </summary>
        public MiceProcess()
        {
            ID = Guid.NewGuid();
            Name = "New Process";
            Description = "";
            Version = "1.0";

            Nodes = new List<Node>();
            Notes = new List<Notes.Note>();
        }

        /// <summary>
        /// Converting to string serialises the whole process through ToString as compressed,
        /// Base64-encoded XML. A null process becomes a null string.
        /// </summary>
        public static implicit operator string(MiceProcess value)
        {
            if (value == null) return null;
            return value.ToString();            
        }

        /// <summary>
        /// Parses the Base64 form through FromString, which builds a new process. A string round
        /// trip therefore yields a copy, not the same instance.
        /// </summary>
        public static implicit operator MiceProcess(string value)
        {
            return FromString(value);
        }

        /// <summary>
        /// Returns at once. Evaluation happens on one lowest-priority thread running Evaluate,
        /// which starts a further thread per node. Evaluating is set here before that thread
        /// starts, so a second call made right afterwards already sees it.
        /// </summary>
        public void Run()
        {
            if (!Evaluating)
            {
                Evaluating = true;
                Thread evalThread = new Thread(Evaluate);
                evalThread.Priority = ThreadPriority.Lowest;
                evalThread.Start();
            }
        }

        /// <summary>
        /// Deep copy made by serialising to XML and loading it back, so nodes, connections, notes
        /// and settings are rebuilt. The root Version matches the running assembly, so UpdateXML is
        /// skipped. The copy keeps the same process ID because Load reads it from Settings.
        /// </summary>
        public object Clone()
        {
            return Load(GenerateXML());
        }
        
        /// <summary>
        /// Returns the completion from 0 - 100
        /// </summary>
        public double GetCompletionStatus()
        {
            // An empty process counts as complete. Ready nodes count as 100, nodes with RunError
            // as 0, and all others as their RunProgress; the sum is averaged over the node count.
            // Example: four nodes, two Ready, one at RunProgress 50 and one with RunError, give
            // (100+100+50+0)/4 = 62.5.
            if (Nodes.Count < 1) return 100;
            double parts = 0;
            foreach (Node n in Nodes)
            {
                if (n.Status == Node.NodeStatus.Ready) parts += 100;
                else if (!n.RunError) parts += n.RunProgress;
            }
            return parts / Nodes.Count;
        }

        public string GetCompletionStatusString()
        {
            // Formats to one decimal place and appends a percent sign, so 62.5 becomes "62.5%".
            // The decimal separator follows the current culture.
            return GetCompletionStatus().ToString("0.0") + "%";
        }

        public bool HasErrors()
        {
            // Stops at the first node with RunError set. An empty process has no errors.
            foreach (Node n in Nodes)
            {
                if (n.RunError) return true;
            }
            return false;
        }

        public bool HasDummy()
        {
            foreach (Node n in Nodes)
            {
                // Compares the exact runtime type, so only NodeDummy itself counts, not types
                // derived from it. Load inserts these placeholders for nodes it could not restore.
                if (n.GetType()==typeof(NodeDummy)) return true;
            }
            return false;
        }

        public int CountErrors()
        {
            // Counts the nodes with RunError set; returns 0 for an empty process.
            int e = 0;
            foreach (Node n in Nodes)
            {
                if (n.RunError) e++;
            }
            return e;
        }

        public bool LicenseCheck()
        {
            // Requires IsLicensed on every node and stops at the first that fails. An empty
            // process passes.
            foreach (Node n in Nodes)
            {
                if (!n.IsLicensed()) return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the thread started by Run. Scheduling works on a snapshot of Nodes. A dictionary
        /// maps each started thread to whether its ending still has to be handled: true while
        /// pending, false once the thread has ended and its rescan has run. The loop continues
        /// while any entry is true. Before it stops, it starts one pending RunSingle node if there
        /// is one.
        /// </summary>
        private void Evaluate()
        {
            // Both flags are cleared first, so an Aborting value left over from an earlier run
            // does not end this one immediately.
            Aborted = false;
            Aborting = false;
            Dictionary<Thread, bool> threads = new Dictionary<Thread, bool>();
            bool multiThreadWhile = true;
            // Scheduling uses this copy, so the run works on the nodes that existed when it
            // started even if Nodes is changed meanwhile.
            List<Node> _nodes = new List<Node>();
            foreach (Node n in Nodes)
            {
                _nodes.Add(n);
                // Removing the handler before adding it keeps each node subscribed only once, even
                // across many runs.
                n.NodeEvent -= ProcessNodeEvent;
                n.NodeEvent += ProcessNodeEvent;
            }

            // First wave: every idle node whose inputs are ready and that is not RunSingle gets
            // its own thread. RunError is cleared before the thread starts.
            foreach (Node n in _nodes)
            {
                if (n.Status == Node.NodeStatus.Idle && n.IsInputsReady() && !n.RunSingle)
                {
                    n.RunError = false;
                    threads.Add(RunNode(n), true);
                }
            }

            // When no parallel node could start, a single RunSingle node is started instead, so a
            // process made only of RunSingle nodes still begins.
            if (threads.Count == 0)
            {
                foreach (Node n in _nodes)
                {
                    if (n.Status == Node.NodeStatus.Idle && n.IsInputsReady() && n.RunSingle)
                    {
                        n.RunError = false;
                        threads.Add(RunNode(n), true);
                        break;
                    }
                }
            }

            // Polls every 10 ms. Threads added during a pass raise threads.Count, so the same for
            // loop also checks them.
            while (multiThreadWhile)
            {
                Thread.Sleep(10);
                for (int q=0;q<threads.Count; q++)
                {
                    KeyValuePair<Thread, bool> thread = threads.ElementAt(q);
                    // Only a thread that has ended and is still marked true triggers a rescan.
                    // Marking it false first ensures its ending is handled once. While Aborting is
                    // set, no rescan happens.
                    if (!thread.Key.IsAlive)
                    {
                        thread = threads.ElementAt(q);
                        if (thread.Value && !Aborting)
                        {
                            threads[thread.Key] = false;
                            // Rescan after a node finishes: nodes whose inputs have become ready
                            // are started, except those with RunError or RunSingle set.
                            foreach (Node n in _nodes)
                            {
                                // Nodes that are already running are not Idle, so they are not
                                // started again here.
                                if (n.Status == Node.NodeStatus.Idle && n.IsInputsReady() && !n.RunError && !n.RunSingle)
                                {
                                    threads.Add(RunNode(n), true);
                                }
                                // With MemoryEfficientEvaluation on, each non-leaf node not yet
                                // collected is collected during a rescan, whatever its status.
                                if (MemoryEfficientEvaluation && !n.GarbageCollected && !n.IsLeaf)
                                {
                                    n.GarbageCollect();
                                }
                            }
                        }
                    }
                }

                // The loop continues while any thread is still marked true, that is, while its
                // ending has not yet been seen.
                multiThreadWhile = false;
                foreach (KeyValuePair<Thread, bool> thread in threads)
                {
                    if (thread.Value)
                    {
                        multiThreadWhile = true;
                        break;
                    }
                }

                // When no thread is pending, every node thread has ended. One ready RunSingle node
                // without RunError is then started and the loop continues, so that node runs while
                // no other node thread is alive.
                if (!multiThreadWhile)
                {
                    foreach (Node n in _nodes)
                    {
                        if (n.Status == Node.NodeStatus.Idle && n.IsInputsReady() && !n.RunError && n.RunSingle)
                        {
                            threads.Add(RunNode(n), true);
                            multiThreadWhile = true;
                            break;
                        }
                    }
                }

                // Abort path: every node in the snapshot gets Abort. The thread then spins,
                // without sleeping, until no node reports Running; only then is the loop ended and
                // Aborted set.
                if (Aborting)
                {
                    foreach (Node n in _nodes) n.Abort();
                    bool allStopped = false;
                    while (!allStopped)
                    {
                        allStopped = true;
                        foreach (Node n in _nodes)
                        {
                            if (n.Status == Node.NodeStatus.Running) allStopped = false;
                        }
                    }
                    multiThreadWhile = false;
                    Aborted = true;
                }
                
            }
            // After the loop the thread table is dropped and a full collection runs with one-off
            // compaction of the large object heap. Only after that is Evaluating cleared, allowing
            // Run to start again.
            threads.Clear();
            System.Runtime.GCSettings.LargeObjectHeapCompactionMode = System.Runtime.GCLargeObjectHeapCompactionMode.CompactOnce;
            GC.Collect();
            Evaluating = false;

        }

        

        private void ProcessNodeEvent(Node sender, NodeEventArgs e)
        {
            // The null-conditional call skips raising the event when there are no subscribers.
            NodeEvent?.Invoke(sender, e);
        }

        public Thread RunNode(Node node)
        {
            // Parent is assigned before the thread starts, so it is already set when the node's
            // Run executes. The returned thread is the one Evaluate polls with IsAlive.
            node.Parent = this;
            Thread nodeThread = new Thread(node.Run);
            nodeThread.Priority = ThreadPriority.Lowest;
            nodeThread.Start();
            return nodeThread;
        }

        public List<string> CheckGroupCreation()
        {
            // Validates the whole process as a group candidate. An empty result means CreateGroup
            // would accept Nodes.
            return CheckGroupCreation(Nodes);
        }

        /// <summary>
        /// Clone a node selection. IO's will be cloned and attached accordingly with the new nodes.
        /// </summary>

        public static List<Node> CloneWithConnections(List<Node> nodes)
        {
            // Each clone keeps the same index as its source, which lets the second pass find a
            // node's clone through IndexOf. Clones start unselected.
            List<Node> clonedNodes = new List<Node>();
            foreach (Node n in nodes)
            {
                Node c = n.Clone();
                c.IsSelected = false;
                clonedNodes.Add(c);
            }

            // Rebuilds only links whose both ends are in the selection. Each link is seen once,
            // from its output side, and added to both clones' lists, matched by IO name; links to
            // outside nodes are dropped. Example: for selection [A, B] with A.Out linked to B.In
            // and to C.In, the clones get only clone A.Out linked to clone B.In.
            int ni = 0;
            foreach (Node n in nodes)
            {
                foreach (NodeIO o in n.Outputs.Values)
                {
                    foreach (NodeIO io in o.ConnectedNodes)
                    {
                        if (nodes.Contains(io.Parent))
                        {
                            NodeIO o1 = clonedNodes.ElementAt(ni).Outputs[o.Name];
                            NodeIO i1 = clonedNodes.ElementAt(nodes.IndexOf(io.Parent)).Inputs[io.Name];
                            o1.ConnectedNodes.Add(i1);
                            i1.ConnectedNodes.Add(o1);
                        }
                    }
                }
                ni++;
            }

            return clonedNodes;
        }

        public static NodeGroup CreateGroup(List<Node> nodes)
        {
            // Unnamed overload. Empty name and description leave the group's default name and
            // tooltip in place.
            return CreateGroup("", "", nodes);
        }

        public static NodeGroup CreateGroup(string name, string description, List<Node> nodes)
        {
            // Returns null when CheckGroupCreation reports any problem. An empty list always fails
            // that check, so the averaging below never divides by zero.
            List<string> incomplete = CheckGroupCreation(nodes);
            NodeGroup group = null;
            if (incomplete.Count == 0)
            {
                //Calculate center 
                int cx = 0;
                // Integer average of the bounding-box X and Y values; the division truncates, so X
                // values 10 and 21 give 31 / 2 = 15.
                int cy = 0;
                foreach (Node n in nodes)
                {
                    cx += n.BoundingBox.X;
                    cy += n.BoundingBox.Y;
                }
                cx = cx / nodes.Count;
                cy = cy / nodes.Count;

                //Clone the selected nodes and repair connections
                List<Node> clonedNodes = CloneWithConnections(nodes);

                //Invalidate the cloned cells for rendering
                foreach (Node c in clonedNodes)
                {
                    c.Invalidate(false);
                }

                //Create a new group                
                MiceProcess groupContainer = new MiceProcess();
                groupContainer.Nodes = clonedNodes;
                group = new NodeGroup();
                group.GroupProcess = groupContainer;
                if (name.Length > 0)
                    group.GroupName = name;
                if (description.Length > 0)
                    group.CustomTooltip = description;
                group.Offset(-cx, -cy);
            }
            return group;
        }

        public void SetOutputPath(string path)
        {
            // Sets OutPath only on nodes whose NodeType is Export and whose immediate base class
            // is AbstractNodeExport. A type that derives from it through an intermediate class is
            // skipped.
            foreach (Node n in Nodes)
            {
                if (n.NodeType==Node.NodeTypes.Export && n.GetType().BaseType == typeof(AbstractNodeExport))
                {
                    (n as AbstractNodeExport).OutPath = path;
                }
            }
        }

        public static List<string> CheckGroupCreation(List<Node> nodes)
        {
            // Collects readable reasons why a selection cannot become a group; an empty list means
            // it can. Repeaters mark the boundary. One fed from outside, or unconnected on In,
            // becomes a named group input. One feeding outside, or unconnected on Out, becomes a
            // named group output. Its Description is the name. Normal nodes must lie entirely
            // inside the selection.
            List<string> incomplete = new List<string>();
            // An empty selection returns at once with a single reason, before the missing-repeater
            // checks could add more.
            if (nodes.Count == 0)
            {
                incomplete.Add("There are no nodes to create a group from.");
                return incomplete;
            }
            
            // Keyed by repeater Description so duplicate names can be detected. Only their counts
            // are used at the end.
            Dictionary<string, NodeIO> inputRepeaters = new Dictionary<string, NodeIO>();
            Dictionary<string, NodeIO> outputRepeaters = new Dictionary<string, NodeIO>();

            foreach (Node n in nodes)
            {
                if (n.NodeType == Node.NodeTypes.Repeater)
                {
                    //Variables
                    bool inputOutside = false;
                    // inputOutside and outputOutside mean a side links to a node outside the
                    // selection, or has no link at all. splitter means an outside-linked side also
                    // links inside. joint means both sides are linked, and only inside.
                    bool outputOutside = false;
                    bool splitter = false;
                    bool joint = false;

                    //Check if there is an outside connection
                    //Check input
                    if (n.Inputs["In"].HasConnectedNodes())
                    {
                        foreach(NodeIO io in n.Inputs["In"].ConnectedNodes)
                        {
                            if (!nodes.Contains(io.Parent))
                            {
                                inputOutside = true;
                            }
                        }
                        if (inputOutside)
                        {
                            foreach (NodeIO io in n.Inputs["In"].ConnectedNodes)
                            {
                                if (nodes.Contains(io.Parent))
                                {
                                    splitter = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        inputOutside = true;
                    }

                    //Check output
                    if (n.Outputs["Out"].HasConnectedNodes())
                    {
                        foreach (NodeIO io in n.Outputs["Out"].ConnectedNodes)
                        {
                            if (!nodes.Contains(io.Parent))
                            {
                                outputOutside = true;
                            }
                        }
                        if (outputOutside)
                        {
                            foreach (NodeIO io in n.Outputs["Out"].ConnectedNodes)
                            {
                                if (nodes.Contains(io.Parent))
                                {
                                    splitter = true;
                                    break;
                                }
                            }
                        }
                    }
                    else
                    {
                        outputOutside = true;
                    }

                    //Check for splitter / joint
                    if (!inputOutside && !outputOutside)
                    {
                        // Reached only when both sides have links and none of them leaves the
                        // selection. Both loops therefore find no outside parent, and joint stays
                        // true.
                        joint = true;
                        foreach (NodeIO io in n.Inputs["In"].ConnectedNodes)
                        {
                            if (!nodes.Contains(io.Parent))
                            {
                                joint = false;
                                break;
                            }
                        }
                        foreach (NodeIO io in n.Outputs["Out"].ConnectedNodes)
                        {
                            if (!nodes.Contains(io.Parent))
                            {
                                joint = false;
                                break;
                            }
                        }
                    }

                    //Check if every thing is ok
                    if (inputOutside ^ outputOutside ^ splitter ^ joint)
                    {
                        if (inputOutside)
                        {
                            // The emptiness test trims, but the dictionary key is the untrimmed
                            // Description, so "A" and "A " count as different names. A missing
                            // description is reported only once, however many repeaters lack one.
                            if (n.Description.Trim().Length > 0)
                            {
                                if (!inputRepeaters.ContainsKey(n.Description))
                                    inputRepeaters.Add(n.Description, n.Inputs["In"]);
                                else
                                    incomplete.Add("Duplicate input repeater name: " + n.Description);
                            }
                            else
                            {
                                if (!incomplete.Contains("One or more input repeaters have no description."))
                                    incomplete.Add("One or more input repeaters have no description.");
                            }
                        }
                        if (outputOutside)
                        {
                            if (n.Description.Trim().Length > 0)
                            {
                                if (!outputRepeaters.ContainsKey(n.Description))
                                    outputRepeaters.Add(n.Description, n.Outputs["Out"]);
                                else
                                    incomplete.Add("Duplicate output repeater name: " + n.Description);
                            }
                            else
                            {
                                if (!incomplete.Contains("One or more output repeaters have no description."))
                                    incomplete.Add("One or more output repeaters have no description.");
                            }
                        }
                    }
                    else
                    {
                        incomplete.Add("Invalid repeater connection.");
                    }

                }
                // Normal nodes must have all required inputs connected, no link on either side to
                // a node outside the selection, and at least one connected output. Each break
                // leaves only the current IO's link list; repeated messages are removed at the
                // end.
                if (n.NodeType==Node.NodeTypes.Normal)
                {
                    if (n.Status == Node.NodeStatus.InputsNotReady) incomplete.Add("Not all requierd node inputs are connected.");
                    foreach (NodeIO i in n.Inputs.Values)
                    {
                        foreach (NodeIO c in i.ConnectedNodes)
                        {
                            if (!nodes.Contains(c.Parent))
                            {
                                incomplete.Add("Normal nodes inside a group can't be connected to nodes outside the group.");
                                break;
                            }
                        }
                    }

                    bool outputsConnected = false;
                    foreach(NodeIO o in n.Outputs.Values)
                    {
                        if (o.ConnectedNodes.Count > 0)
                        {
                            outputsConnected = true;
                        }
                        foreach (NodeIO c in o.ConnectedNodes)
                        {
                            if (!nodes.Contains(c.Parent))
                            {
                                incomplete.Add("Normal nodes inside a group can't be connected to nodes outside the group.");
                                break;
                            }
                        }
                    }
                    if (!outputsConnected)
                    {
                        incomplete.Add("One or more normal nodes in the selection are not connected to anything.");
                    }
                }
            }

            // Every group needs at least one input and one output repeater, so a selection of only
            // normal nodes gets both of these messages. Distinct then drops repeated messages.
            if (inputRepeaters.Count == 0) incomplete.Add("There are no input repeaters.");
            if (outputRepeaters.Count == 0) incomplete.Add("There are no output repeaters.");


            return incomplete.Distinct().ToList();
        }

        /// <summary>
        /// Same element layout as GenerateXML, but nodes write through SaveXMLFast and the MICE
        /// root gets no Version or Timestamp attribute; LoadFast reads this form. The XML is built
        /// in a StringBuilder and parsed into a document. Any failure is replaced by an exception
        /// whose message is only "Error.".
        /// </summary>
        public XmlDocument GenerateXMLFast()
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                using (XmlWriter writer = XmlWriter.Create(sb))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("ID", ID.ToString());
                    writer.WriteElementString("Name", Name.Trim());
                    writer.WriteElementString("Description", Description.ToString().Trim());                    
                    writer.WriteElementString("Version", Version.ToString());
                    writer.WriteElementString("Compress", Compress.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Nodes");
                    foreach (Node node in Nodes)
                    {
                        node.SaveXMLFast(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("Connections");
                    foreach (Node node in Nodes)
                    {
                        node.WriteConnectionsXML(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("Notes");
                    foreach (Notes.Note n in Notes) n.SaveXML(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                }
                XmlDocument doc = new XmlDocument();
                doc.LoadXml(sb.ToString());
                // Set after LoadXml, so it affects only how the document is saved later, not how
                // it was parsed.
                doc.PreserveWhitespace = true;
                return doc;

            }
            catch (Exception)
            {
                throw new Exception("Error.");
            }
        }

        /// <summary>
        /// Main serialisation, used by Save, Clone and ToString. The root's Version attribute holds
        /// the running assembly version, which Load compares to decide whether UpdateXML is needed.
        /// Timestamp records local time down to 100 ns. Settings comes first, then every node, then
        /// every node's connections, then the notes.
        /// </summary>
        public XmlDocument GenerateXML()
        {
            try{
                XmlDocument mem = new XmlDocument();
                using (MemoryStream ms = new MemoryStream())
                using (XmlWriter writer = XmlWriter.Create(ms))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("MICE");
                    writer.WriteAttributeString("Version", Assembly.GetExecutingAssembly().GetName().Version.ToString());
                    writer.WriteAttributeString("Timestamp", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fffffff"));
                    writer.WriteStartElement("Settings");
                    writer.WriteElementString("ID", ID.ToString());
                    writer.WriteElementString("Name", Name.Trim());
                    writer.WriteElementString("Description", Description.ToString().Trim());
                    writer.WriteElementString("Version", Version.ToString());
                    writer.WriteElementString("Compress", Compress.ToString());
                    writer.WriteEndElement();
                    writer.WriteStartElement("Nodes");
                    foreach (Node node in Nodes)
                    {
                        node.SaveXML(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("Connections");
                    foreach (Node node in Nodes)
                    {
                        node.WriteConnectionsXML(writer);
                    }
                    writer.WriteEndElement();
                    writer.WriteStartElement("Notes");
                    foreach (Notes.Note n in Notes) n.SaveXML(writer);
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    // Flush pushes buffered output into the stream and the rewind lets Load read
                    // it from the start. Without either step, Load would see an incomplete or
                    // empty stream.
                    writer.Flush();
                    ms.Position = 0;
                    mem.Load(ms);                    

                }
                return mem;
                
            }
            catch (Exception e)
            {
                // Any failure is rethrown carrying only the inner message.
                throw new Exception(e.Message);
            }
        }

        public void Save(string filename)
        {
            // Uncompressed, the document is saved straight to the file. Compressed, it is first
            // saved into memory and then copied through gzip into a file created or truncated by
            // FileMode.Create. Any failure surfaces as one exception naming the file.
            try
            {
                XmlDocument doc = GenerateXML();
                if (!Compress)
                {
                    doc.Save(filename);
                }
                else
                {
                    using (MemoryStream ms = new MemoryStream())
                    using (FileStream fs = new FileStream(filename, FileMode.Create))
                    {
                        doc.Save(ms);
                        ms.Position = 0;
                        using (GZipStream compressionStream = new GZipStream(fs, CompressionLevel.Optimal))
                        {
                            ms.CopyTo(compressionStream);
                            compressionStream.Close();
                            fs.Close();
                        }
                    }
                }
            }
            catch
            {
                throw new Exception("Error while saving " + filename + ".");
            }
        }


        public static MiceProcess Load(string filename)
        {
            XmlDocument doc = new XmlDocument();
            // The whole file is read into memory. Its first four bytes are compared with the start
            // of a gzip stream (ID bytes 0x1F 0x8B, deflate method 8, no flags). Files of four
            // bytes or fewer are always treated as plain XML.
            byte[] data = File.ReadAllBytes(filename);
            bool compressed = false;

            if (data.Length > 3)
            {
                if (data[0] == 31 && data[1] == 139 && data[2] == 8 && data[3] == 0)
                {
                    compressed = true;
                }
            }
            

            using (MemoryStream originalFileStream = new MemoryStream(data))
            using (MemoryStream mem = new MemoryStream())
            {
                if (!compressed)
                {
                    doc.Load(originalFileStream);
                }
                else
                {
                    using (GZipStream decompressionStream = new GZipStream(originalFileStream, CompressionMode.Decompress))
                    {
                        decompressionStream.CopyTo(mem);
                        mem.Position = 0;
                        doc.Load(mem);
                    }
                }
            }
            // "@@@@@" is the name Load(XmlDocument) gives a document whose Settings lack Name.
            // Here it is replaced by the file name up to its first dot, so "scan.v2.mice" gives
            // "scan".
            MiceProcess p = MiceProcess.Load(doc);
            if (p.Name=="@@@@@") p.Name = ((new FileInfo(filename)).Name.Split('.'))[0];
            return p;
        }

        /// <summary>
        /// Rewrites an older document in place so the current loader can read it. Node attributes
        /// become Settings entries, renamed node and IO types are mapped, old Type/Name IO
        /// attributes become T/N, and long IO IDs are replaced with fresh ones, with Connections
        /// updated to match. It runs before any node is created. Any failure is reported as an
        /// exception about updating the old save file.
        /// </summary>
        private static void UpdateXML(XmlDocument doc)
        {
            try
            {
                XmlNode mice = doc["MICE"];
                Dictionary<string, string> delinks = new Dictionary<string, string>();
                List<XmlNode> links = new List<XmlNode>();

                foreach (XmlNode node in mice["Nodes"])
                {
                    // Every node gets a Settings element, so later steps can append to
                    // node["Settings"] without checking for null.
                    if (node["Settings"]==null)
                    {
                        XmlElement s = doc.CreateElement("Settings");
                        node.AppendChild(s);
                    }
                    // Attributes outside this list are copied into SN elements with N as the name
                    // and V as the value, so Otsu="True" becomes an SN with N="Otsu" and V="True".
                    // The attributes themselves stay on the node.
                    List<string> tags = new List<string> { "Type", "ID", "NodeVersion", "V", "X", "Y", "FI", "T" };
                    foreach (XmlAttribute a in node.Attributes)
                    {
                        if (!tags.Contains(a.Name))
                        {
                            XmlElement sn = doc.CreateElement("SN");
                            XmlAttribute an = doc.CreateAttribute("N");
                            an.Value = a.Name;
                            XmlAttribute av = doc.CreateAttribute("V");
                            av.Value = a.Value;
                            sn.Attributes.Append(an);
                            sn.Attributes.Append(av);
                            node["Settings"].AppendChild(sn);
                        }
                    }
                    // Ensures FI exists and applies two node-type renames to T by substring
                    // replacement, before the per-type blocks below test T.
                    if (!HasAttribute(node, "FI")) AppendAttribute(doc, node, "FI", "");
                    node.Attributes["T"].Value = node.Attributes["T"].Value.Replace("NodeConsolidateData", "NodeMergeData");
                    node.Attributes["T"].Value = node.Attributes["T"].Value.Replace("NodeMaskMauerDistance", "NodeMaskMaurerDistance");

                    // An image-to-mask node whose Otsu setting is True becomes an Otsu threshold
                    // node at version 1.0 with no settings. RemoveAll also empties the live child
                    // list, so the loop ends after the match.
                    if (node.Attributes["T"].Value.Equals("NodeImageToMask"))
                    {
                        XmlNodeList nodes = node["Settings"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["N"]!=null && nodes[i].Attributes["N"].Value=="Otsu" && nodes[i].Attributes["V"].Value=="True")
                            {
                                node.Attributes["T"].Value = "NodeOtsuThreshold";
                                node.Attributes["V"].Value = "1.0";
                                node["Settings"].RemoveAll();
                            }
                        }
                    }

                    if (node.Attributes["T"].Value.Equals("NodeExportDB"))
                    {
                        XmlNodeList nodes = node["Inputs"].ChildNodes;
                        for (int i=0;i<nodes.Count;i++)
                        {
                            if (nodes[i].Attributes["N"] != null && nodes[i].Attributes["N"].Value == "Image")
                            {
                                nodes[i].Attributes["N"].Value = "Images";
                            }
                        }
                    }

                    // Inputs typed RTStruct on these two exporters are retyped to
                    // RTStructCollection.
                    if (node.Attributes["T"].Value.Equals("NodeExportRTSTRUCT") || node.Attributes["T"].Value.Equals("NodeExportStructSTL"))
                    {
                        XmlNodeList nodes = node["Inputs"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["T"] != null && nodes[i].Attributes["T"].Value == "RTStruct")
                            {
                                nodes[i].Attributes["T"].Value = "RTStructCollection";
                            }
                        }
                    }

                    // The selector becomes a filter. Its Struct output becomes Out, typed
                    // RTStructCollection; its collection input becomes In with MA set to 1; and an
                    // Action setting of Keep is added.
                    if (node.Attributes["T"].Value.Equals("NodeStructSelector"))
                    {
                        node.Attributes["T"].Value = "NodeStructFilter";
                        XmlNodeList nodes = node["Outputs"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["N"] != null && nodes[i].Attributes["N"].Value == "Struct")
                            {
                                nodes[i].Attributes["T"].Value = "RTStructCollection";
                                nodes[i].Attributes["N"].Value = "Out";
                            }
                        }
                        XmlNodeList nodes2 = node["Inputs"].ChildNodes;
                        for (int i = 0; i < nodes2.Count; i++)
                        {
                            if (nodes2[i].Attributes["N"] != null && nodes2[i].Attributes["N"].Value == "Struct Collections")
                            {
                                nodes2[i].Attributes["N"].Value = "In";
                                nodes2[i].Attributes["MA"].Value = "1";
                            }
                        }
                        XmlElement s = doc.CreateElement("SN");
                        s.SetAttribute("N", "Action");
                        s.SetAttribute("V", "Keep");
                        node["Settings"].AppendChild(s);
                    }

                    if (node.Attributes["T"].Value.Equals("NodeMaskToStruct"))
                    {
                        XmlNodeList nodes = node["Outputs"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["N"] != null && nodes[i].Attributes["N"].Value == "Out")
                            {
                                nodes[i].Attributes["T"].Value = "RTStructCollection";
                            }
                        }
                    }

                    // Renamed to a processor with an Action=Keep setting. The Structs input is
                    // renamed and retyped, and its ID gets an "a" suffix, so Connections entries
                    // that hold the old ID no longer name this input.
                    if (node.Attributes["T"].Value.Equals("NodeStructRenderer"))
                    {
                        node.Attributes["T"].Value = "NodeStructProcessor";
                        XmlNodeList nodes = node["Inputs"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["N"] != null && nodes[i].Attributes["N"].Value == "Structs")
                            {
                                nodes[i].Attributes["N"].Value = "Structures";
                                nodes[i].Attributes["T"].Value = "RTStructCollection";
                                nodes[i].Attributes["MA"].Value = "1";
                                nodes[i].Attributes["ID"].Value = nodes[i].Attributes["ID"].Value + "a";
                            }
                        }
                        XmlElement s = doc.CreateElement("SN");
                        s.SetAttribute("N", "Action");
                        s.SetAttribute("V", "Keep");
                        node["Settings"].AppendChild(s);
                    }

                    // The Mask input becomes Masks, with MA set to 2147483647, which is
                    // int.MaxValue.
                    if (node.Attributes["T"].Value.Equals("NodeImageStatistics"))
                    {
                        XmlNodeList nodes = node["Inputs"].ChildNodes;
                        for (int i = 0; i < nodes.Count; i++)
                        {
                            if (nodes[i].Attributes["N"] != null && nodes[i].Attributes["N"].Value == "Mask")
                            {
                                nodes[i].Attributes["MA"].Value = "2147483647";
                                nodes[i].Attributes["N"].Value = "Masks";
                            }
                        }
                    }

                    // IO conversion for every node. An old Type attribute first gets the type
                    // renames. Its value, stripped of the Mice.Types., Mice.Core.Types. and
                    // System. prefixes, then becomes T, and Name becomes N; both old attributes
                    // are removed. Example: Type "Mice.Types.Plot" becomes T "CurveCollection".
                    XmlNodeList inputs = node["Inputs"].ChildNodes;
                    XmlNodeList outputs = node["Outputs"].ChildNodes;

                    for (int i = 0; i < inputs.Count; i++)
                    {
                        if (inputs[i].Attributes["Type"] != null)
                        {
                            inputs[i].Attributes["Type"].Value = inputs[i].Attributes["Type"].Value.Replace("Mice.InternalTypes.Plot", "Mice.Types.CurveCollection");
                            inputs[i].Attributes["Type"].Value = inputs[i].Attributes["Type"].Value.Replace("Mice.Types.Plot", "Mice.Types.CurveCollection");
                            inputs[i].Attributes["Type"].Value = inputs[i].Attributes["Type"].Value.Replace("Mice.Types.AdvancedTextString", "Mice.InternalTypes.AdvancedTextString");
                            inputs[i].Attributes["Type"].Value = inputs[i].Attributes["Type"].Value.Replace("Mice.Types.DicomTagString", "Mice.InternalTypes.DicomTagString");
                            XmlAttribute newAttribute = doc.CreateAttribute("N");
                            newAttribute.Value = inputs[i].Attributes["Name"].Value;
                            inputs[i].Attributes.Append(newAttribute);
                            XmlAttribute newAttribute2 = doc.CreateAttribute("T");
                            newAttribute2.Value = inputs[i].Attributes["Type"].Value.Replace("Mice.Types.", "").Replace("Mice.Core.Types.", "").Replace("System.", "");
                            inputs[i].Attributes.Append(newAttribute2);
                            inputs[i].Attributes.Remove(inputs[i].Attributes["Type"]);
                            inputs[i].Attributes.Remove(inputs[i].Attributes["Name"]);
                        }
                        // IDs longer than 16 characters get a new Node.NewID(). delinks maps each
                        // old ID to one new ID, so an ID seen twice gets the same replacement.
                        if (inputs[i].Attributes["ID"].Value.Length > 16)
                        {
                            if (!delinks.ContainsKey(inputs[i].Attributes["ID"].Value)) delinks.Add(inputs[i].Attributes["ID"].Value, Node.NewID());
                            inputs[i].Attributes["ID"].Value = delinks[inputs[i].Attributes["ID"].Value];
                        }

                    }
                    for (int i = 0; i < outputs.Count; i++)
                    {
                        if (outputs[i].Attributes["Type"] != null)
                        {
                            outputs[i].Attributes["Type"].Value = outputs[i].Attributes["Type"].Value.Replace("Mice.Types.Plot", "Mice.Types.CurveCollection");
                            outputs[i].Attributes["Type"].Value = outputs[i].Attributes["Type"].Value.Replace("Mice.InternalTypes.Plot", "Mice.Types.CurveCollection");
                            outputs[i].Attributes["Type"].Value = outputs[i].Attributes["Type"].Value.Replace("Mice.Types.AdvancedTextString", "Mice.InternalTypes.AdvancedTextString");
                            outputs[i].Attributes["Type"].Value = outputs[i].Attributes["Type"].Value.Replace("Mice.Types.DicomTagString", "Mice.InternalTypes.DicomTagString");
                            XmlAttribute newAttribute = doc.CreateAttribute("N");
                            newAttribute.Value = outputs[i].Attributes["Name"].Value;
                            outputs[i].Attributes.Append(newAttribute);
                            XmlAttribute newAttribute2 = doc.CreateAttribute("T");
                            newAttribute2.Value = outputs[i].Attributes["Type"].Value.Replace("Mice.Types.", "").Replace("Mice.Core.Types.", "").Replace("System.", "");
                            outputs[i].Attributes.Append(newAttribute2);
                            outputs[i].Attributes.Remove(outputs[i].Attributes["Type"]);
                            outputs[i].Attributes.Remove(outputs[i].Attributes["Name"]);
                        }
                        if (outputs[i].Attributes["ID"].Value.Length > 16)
                        {
                            if (!delinks.ContainsKey(outputs[i].Attributes["ID"].Value)) delinks.Add(outputs[i].Attributes["ID"].Value, Node.NewID());
                            outputs[i].Attributes["ID"].Value = delinks[outputs[i].Attributes["ID"].Value];
                        }
                    }
                }
                foreach (XmlNode n in links)
                {
                    n.ParentNode.RemoveChild(n);
                }
                // Connections are rewritten only after every node's IOs have been remapped, so
                // both ends of each link get their new IDs.
                if (delinks.Count > 0)
                {
                    foreach(XmlNode node in mice["Connections"])
                    {
                        if (delinks.ContainsKey(node.Attributes["ID1"].Value))
                        {
                            node.Attributes["ID1"].Value = delinks[node.Attributes["ID1"].Value];
                        }
                        if (delinks.ContainsKey(node.Attributes["ID2"].Value))
                        {
                            node.Attributes["ID2"].Value = delinks[node.Attributes["ID2"].Value];
                        }
                    }
                }
            }
            catch (Exception e)
            {
                throw new Exception("Could not update old savefile " + e.Message);
            }
        }


        private bool IsNodeType(XmlNode node, string type)
        {
            // Substring test on the Type attribute, so "NodeExport" also matches "NodeExportDB". A
            // node without Type throws.
            return node.Attributes["Type"].Value.Contains(type);
        }

        private static bool HasAttribute(XmlNode node, string attribute)
        {
            // The attribute indexer returns null when the attribute is absent.
            return node.Attributes[attribute] != null;
        }

        private static void SetAttribute(XmlNode node, string attribute, string value)
        {
            // Expects the attribute to exist; it does not create one.
            node.Attributes[attribute].Value = value;
        }

        private static void AppendAttribute(XmlDocument doc, XmlNode node, string attribute, string value)
        {
            // XmlAttributeCollection.Append replaces an existing attribute of the same name, so
            // this overwrites. AppendAttributeIfNotPresent keeps an existing value instead.
            XmlAttribute newAttribute = doc.CreateAttribute(attribute);
            newAttribute.Value = value;
            node.Attributes.Append(newAttribute);
        }

        private static void AppendAttributeIfNotPresent(XmlDocument doc, XmlNode node, string attribute, string value)
        {
            if (!HasAttribute(node, attribute))
            {
                XmlAttribute newAttribute = doc.CreateAttribute(attribute);
                newAttribute.Value = value;
                node.Attributes.Append(newAttribute);
            }
        }

        public Dictionary<string,NodeIO> LoadFast(XmlDocument doc)
        {
            // Counterpart to GenerateXMLFast; it fills this instance instead of creating a new
            // one. It skips the version check and UpdateXML and has no dummy fallback, so an
            // unknown T, a duplicate IO ID or a connection to a missing ID throws. Nodes and Notes
            // are replaced only at the end. Returns the output IOs keyed by ID.
            List<Node> loadedNodes = new List<Node>();
            List<Notes.Note> loadedNotes = new List<Notes.Note>();
            Dictionary<string, NodeIO> ios = new Dictionary<string, NodeIO>();

            XmlNode mice = doc["MICE"];

            XmlNode settings = mice.SelectSingleNode("Settings");
            Name = settings["Name"].InnerText;
            ID = Guid.Parse(settings["ID"].InnerText);
            Description = settings["Description"].InnerText;
            Version = settings["Version"].InnerText;
            Compress = bool.Parse(settings["Compress"].InnerText);

            foreach (XmlNode node in mice["Nodes"])
            {
                Node n = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[node.Attributes["T"].Value]);
                // Plugin nodes get Setup with their XML before LoadXMLFast, as in Load.
                if (n.NodeType==Node.NodeTypes.Plugin)
                {
                    (n as NodePlugin).Setup(node);
                }
                n.LoadXMLFast(node);
                loadedNodes.Add(n);
            }

            // Inputs and outputs share one ID table, so connection ends are found whichever side
            // they are on. Only outputs go into the returned dictionary.
            Dictionary<string, NodeIO> ioStack = new Dictionary<string, NodeIO>();

            foreach (Node n in loadedNodes)
            {
                foreach (NodeIO io in n.Inputs.Values)
                {
                    ioStack.Add(io.ID.ToString(), io);
                }
                foreach (NodeIO io in n.Outputs.Values)
                {
                    ioStack.Add(io.ID.ToString(), io);
                    ios.Add(io.ID, io);
                }
            }

            foreach (XmlNode node in mice["Connections"])
            {
                string id1 = node.Attributes["ID1"].Value;
                string id2 = node.Attributes["ID2"].Value;
                // Each connection is recorded on both of its ends.
                ioStack[id1].ConnectedNodes.Add(ioStack[id2]);
                ioStack[id2].ConnectedNodes.Add(ioStack[id1]);
            }

            //Load notes
            foreach (XmlNode note in mice["Notes"])
            {
                Notes.Note n = new Notes.Note();
                n.LoadXML(note);
                loadedNotes.Add(n);
            }

            foreach (Node n in loadedNodes)
            {
                n.Invalidate(false);
            }

            Nodes = loadedNodes;
            Notes = loadedNotes;

            return ios;

        }        

        public override string ToString()
        {
            // Serialises through GenerateXML, deflates the UTF-8 text and Base64-encodes it,
            // giving a single-line string that FromString reverses. leaveOpen keeps memoryStream
            // usable after the DeflateStream is closed. The Close must come before ToArray because
            // it writes the final compressed block.
            using (MemoryStream firstStream = new MemoryStream(Encoding.UTF8.GetBytes((GenerateXML().InnerXml))))                
            using (MemoryStream memoryStream = new MemoryStream())
            using (DeflateStream zipStream = new DeflateStream(memoryStream, CompressionMode.Compress, true))
            {
                firstStream.Position = 0;
                firstStream.CopyTo(zipStream);
                zipStream.Close();
                return Convert.ToBase64String(memoryStream.ToArray());
            }
        }

        public static MiceProcess FromString(string s)
        {
            // Base64-decodes, inflates, then parses the text as UTF-8, retrying as ASCII if that
            // fails. The document then goes through Load, so version updates and dummy handling
            // apply. Malformed Base64 throws FormatException before any parsing.
            byte[] data = Convert.FromBase64String(s);
            using (MemoryStream ms1 = new MemoryStream())
            using (MemoryStream ms = new MemoryStream(data))
            {
                using (DeflateStream zipStream = new DeflateStream(ms, CompressionMode.Decompress))
                {
                    zipStream.CopyTo(ms1);
                    ms1.Position = 0;
                }
                XmlDocument doc = new XmlDocument();
                byte[] bytes = ms1.ToArray();
                try
                {
                    doc.LoadXml(Encoding.UTF8.GetString(bytes));
                }
                catch
                {
                    doc.LoadXml(Encoding.ASCII.GetString(bytes));
                }
                return Load(doc);
            }
        }

        public static MiceProcess Load(XmlDocument doc)
        {
            MiceProcess process = new MiceProcess();
            List<Node> loadedNodes = new List<Node>();
            List<Notes.Note> loadedNotes = new List<Notes.Note>();

            // ws records how far loading got and is appended as Code to the single exception
            // thrown on any failure; for example, a root without a Version attribute fails with
            // Code 5. Nodes of unknown type become NodeDummy placeholders and set LoadError
            // instead of failing the load. Nodes and Notes are assigned only after the whole
            // document has been read.
            int ws = 0;
            try
            {
                ws = 1;
                XmlNode mice = doc.SelectSingleNode("MICE");
                ws = 2;
                XmlNode settings = mice.SelectSingleNode("Settings");
                // Each setting is optional; a missing or unparsable ID or Compress keeps the
                // constructor's default. Without Name, the "@@@@@" sentinel is stored, which
                // Load(string) replaces with the file name. Without a Settings element, the name
                // falls back to a Name attribute on the root.
                if (settings != null)
                {
                    if (settings["Name"]!=null) { ws = 3; process.Name = settings["Name"].InnerText;}
                    else { ws = 4; process.Name = "@@@@@"; }
                    if (settings["ID"] != null)
                    {
                        Guid id;
                        if (Guid.TryParse(settings["ID"].InnerText, out id))
                        {
                            process.ID = id;
                        }
                    }
                    if (settings["Version"]!=null) process.Version = settings["Version"].InnerText;
                    if (settings["Compress"] != null)
                    {
                        bool c;
                        if (bool.TryParse(settings["Compress"].InnerText,out c)) process.Compress = c;
                    }
                    if (settings["Description"]!=null) process.Description = settings["Description"].InnerText;
                    
                }
                else
                {
                    if (mice.Attributes["Name"]!=null) process.Name = mice.Attributes["Name"].Value;
                }

                ws = 5;
                // Any difference from the running assembly version, higher or lower, triggers
                // UpdateXML on the document before nodes are built.
                if (!mice.Attributes["Version"].Value.Equals(Assembly.GetExecutingAssembly().GetName().Version.ToString()))
                {
                    ws = 6;
                    UpdateXML(doc);
                    process.OlderVersion = true;
                }

                ws = 7;
                foreach (XmlNode node in mice["Nodes"])
                {
                    ws = 8;
                    Node n=null;
                    bool dummy = false;
                    ws = 9;

                    // T selects the node class through TypeDictionary. A failing constructor
                    // aborts the whole load, with the type name in the message.
                    if (TypeDictionary.NodeDictionary.ContainsKey(node.Attributes["T"].Value))
                    {
                        ws = 10;
                        try
                        {
                            n = (Node)Activator.CreateInstance(TypeDictionary.NodeDictionary[node.Attributes["T"].Value]);
                        }catch(Exception e)
                        {
                            ws = 11;
                            throw new Exception("Error" + e.Message + " " + node.Attributes["T"].Value);
                        }
                    }
                    else
                    {
                        // For an unknown type, the node's SN settings are flattened into "N: V"
                        // lines, and a dummy built from the XML takes the node's place.
                        ws = 12;
                        string setting = "";
                        if (node["Settings"] != null)
                        {
                            foreach (XmlNode a in node["Settings"].ChildNodes)
                            {
                                setting = setting + a.Attributes["N"].Value + ": " + a.Attributes["V"].Value + "\r\n";
                            }
                        }
                        ws = 14;
                        NodeDummy dum = new NodeDummy();
                        dum.SetupDummy(node);
                        dum.Setting = setting;
                        dummy = true;
                        ws = 15;
                        process.LoadError = true;
                        loadedNodes.Add(dum);
                    }

                    ws = 16;
                    if (!dummy)
                    {
                        bool successfullyLoaded = false;

                        {
                            ws = 17;
                            // Plugin nodes receive their XML through Setup before LoadXML.
                            if(n.NodeType==Node.NodeTypes.Plugin)
                            {
                                (n as NodePlugin).Setup(node);
                            }
                            ws=18;
                            if (!successfullyLoaded)
                            {
                                successfullyLoaded = n.LoadXML(node);
                            }

                            ws=19;
                            // A true result from LoadXML is handled as a failed load. The node is
                            // replaced by a NodeDummy built from it, with its non-structural
                            // attributes listed as settings text, and LoadError is set. A false
                            // result keeps the node.
                            if (successfullyLoaded)
                            {
                                ws = 20;
                                string setting = "";
                                foreach (XmlAttribute a in node.Attributes)
                                {
                                    if (!a.Name.Equals("Type") && !a.Name.Equals("ID") && !a.Name.Equals("GID") && !a.Name.Equals("GR") &&
                                       !a.Name.Equals("NodeVersion") && !a.Name.Equals("DynamicCounter") && !a.Name.Equals("X") && !a.Name.Equals("Y") && !a.Name.Equals("T")
                                        && !a.Name.Equals("FI"))
                                    {
                                        ws = 21;
                                        setting = setting + a.Name + ": " + a.Value + "\r\n";
                                    }
                                }
                                ws = 22;
                                {
                                    NodeDummy dum = new NodeDummy();
                                    dum.SetupDummy(n);
                                    dum.Setting = setting;
                                    process.LoadError = true;
                                    ws = 23;
                                    loadedNodes.Add(dum);
                                }
                            }
                            else
                            {
                                ws = 24;
                                loadedNodes.Add(n);
                            }

                            ws = 25;
                        }
                    }
                }

                // Keyed by the string form of each IO ID. A repeated ID makes Add throw, failing
                // the load with Code 27 or 28.
                Dictionary<string, NodeIO> ios = new Dictionary<string, NodeIO>();
                ws = 26;
                foreach (Node node in loadedNodes)
                {
                    foreach (NodeIO io in node.Inputs.Values)
                    {
                        ws = 27;
                        ios.Add(io.ID.ToString(), io);
                    }
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        ws = 28;
                        ios.Add(io.ID.ToString(), io);
                    }
                }

                ws = 29;
                foreach (XmlNode node in mice["Connections"])
                {
                    ws = 30;
                    string id1 = node.Attributes["ID1"].Value;
                    string id2 = node.Attributes["ID2"].Value;
                    // Connections whose two ends are not both present among the loaded IOs are
                    // skipped without error.
                    if (ios.ContainsKey(id1) && ios.ContainsKey(id2))
                    {
                        ws = 31;
                        ios[id1].ConnectedNodes.Add(ios[id2]);
                        ws = 32;
                        ios[id2].ConnectedNodes.Add(ios[id1]);
                    }
                }

                ws = 33;
                //Load notes
                foreach (XmlNode note in mice["Notes"])
                {
                    ws = 34;
                    Notes.Note n = new Notes.Note();
                    n.LoadXML(note);
                    loadedNotes.Add(n);
                }

                ws = 35;
                foreach (Node node in loadedNodes)
                {
                    ws = 36;
                    node.Invalidate(false);
                }
                ws = 37;


            }
            catch (Exception e)
            {
                throw new Exception("Error while opening file. " + e.Message + " Code: " + ws.ToString());
            }

            process.Nodes = loadedNodes;
            process.Notes = loadedNotes;
            return process;
        }

        internal void ClearData()
        {
            // Calls Invalidate with its default argument on every node, whereas the loaders pass
            // false.
            foreach(Node n in Nodes)
            {
                n.Invalidate();
            }
        }

        public void Dispose()
        {
            // Disposes every node. Notes and the lists themselves are left as they are.
            foreach (Node n in Nodes) n.Dispose();
        }
    }
}
