/*
 * Provides a console panel: a read-only log memo above a single-line command box. Output arrives
 * through WriteLine, which appends a timestamped line at once, or through WriteLineBuffer, which
 * collects lines in a private string until Flush appends them in one step. Pressing Enter records
 * the typed text in CommandHistory and passes it to ProcessCommand, which dispatches on the first
 * lower-cased word to the node or license handlers, while Up and Down walk the history. The node
 * handlers build one instance of every concrete Node subclass by reflection to report summaries
 * and missing descriptions, and "node add" raises NodeAddRequested with a fresh node.
 */
using System;
using System.ComponentModel;
using System.Collections;
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using Mice.Nodes;
using System.Globalization;
using Rennovia.Licensing;
using System.ComponentModel.Design;
using System.Reflection;
using System.Linq;
using System.Security.AccessControl;

namespace Mice.Controls
{
    partial class ConsoleControl : XtraUserControl
    {
        /// <summary>
        /// Holds lines queued by WriteLineBuffer; Flush appends them to the memo and empties it, so
        /// queued text stays invisible until Flush runs.
        /// </summary>
        private string buffer = "";
        public int MaxLines { get; set; }
        public List<string> CommandHistory { get; set; }
        /// <summary>
        /// Index into CommandHistory of the entry that Up shows next; Enter sets it to the newest
        /// entry, Up moves it toward 0 and stops there, and Down moves it toward the end.
        /// </summary>
        public int CommandHistoryPointer = 0;

        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.TextEdit commandEdit;
        private DevExpress.XtraEditors.MemoEdit console;

        public ConsoleControl()
        {
            InitializeComponent();

            this.MaxLines = 200;
            // History starts empty; until a command is entered, Up does nothing and Down clears
            // the command box.
            this.CommandHistory = new List<string>();   
        }

        public void WriteLine(string sender, string text)
        {
            // Each line has the form "<time> [sender]: text" ending in CRLF, with the time
            // formatted in the installed UI culture; the whole memo Text is reassigned on every
            // call, whereas WriteLineBuffer with Flush appends a batch in one assignment.
            console.Text += DateTime.Now.ToString(CultureInfo.InstalledUICulture) + " [" + sender + "]: " + text + "\r\n";

            // Moving the caret to the end before ScrollToCaret keeps the newest line in view.
            console.SelectionStart = console.Text.Length;
            console.ScrollToCaret();
        }

        /// <summary>
        /// Writes each entry as its own timestamped line in list order; an empty list writes
        /// nothing.
        /// </summary>
        public void WriteLine(string sender, List<string> text)
        {
            foreach (string txt in text)
            {
                WriteLine(sender, txt);
            }
        }

        /// <summary>
        /// Same line format as WriteLine, but the text reaches the memo only at the next Flush, so
        /// each timestamp records when the line was queued rather than when it is shown.
        /// </summary>
        public void WriteLineBuffer(string sender, string text)
        {
            buffer += DateTime.Now.ToString(CultureInfo.InstalledUICulture) + " [" + sender + "]: " + text + "\r\n";
        }

        public void Flush()
        {
            // An empty buffer leaves the memo and its scroll position untouched.
            if (buffer.Length > 0)
            {
                this.console.Text += buffer;
                console.SelectionStart = console.Text.Length;
                console.ScrollToCaret();
                buffer = "";
            }
        }

        private void commandEdit_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.Enter)
            {
                // Enter with only whitespace is ignored: nothing is stored and the text stays in
                // the box.
                if (this.commandEdit.Text.Trim().Length > 0)
                {
                    this.CommandHistory.Add(this.commandEdit.Text);
                    // Pointing at the newest entry means the first Up after a command shows that
                    // same command again.
                    this.CommandHistoryPointer = this.CommandHistory.Count-1;

                    this.ProcessCommand();
                }
            }
            else if (e.KeyCode == Keys.Up)
            {
                // Up shows the entry at the pointer and then steps back; with history [a, b, c]
                // after entering c, presses show c, b, a, and further presses keep showing a
                // because the pointer stops at 0.
                if ((this.CommandHistoryPointer >= 0) && (this.CommandHistory.Count > 0))
                {
                    commandEdit.Text = this.CommandHistory.ElementAt<string>(this.CommandHistoryPointer);

                    if (this.CommandHistoryPointer > 0)
                        this.CommandHistoryPointer--;
                }
            }
            else if (e.KeyCode == Keys.Down)
            {
                // Down steps forward first and then shows the entry, clearing the box once at the
                // newest entry; from pointer 0 in [a, b, c], presses show b, then c, then an empty
                // box while the pointer stays at 2.
                if ((this.CommandHistoryPointer < this.CommandHistory.Count-1) && this.CommandHistory.Count > 0)
                {
                    this.CommandHistoryPointer++;
                    commandEdit.Text = this.CommandHistory.ElementAt<string>(this.CommandHistoryPointer);
                }
                else
                {
                    commandEdit.Text = "";
                }
            }
        }

        private void ProcessCommand()
        {
            // The box is disabled while the command runs and only cleared afterwards, so the
            // handlers can still read commandEdit.Text for their messages.
            commandEdit.Enabled = false;

            // Lower-cased and split on single spaces, so "node  summary" with two spaces gives an
            // empty second word and is reported as unknown.
            string[] command = this.commandEdit.Text.ToLower().Split(' ');
            switch (command[0])
            {
                case "node": this.ProcessNodeCommand(command); break;
                case "license": this.CheckLicense(); break;
                default: WriteLine("MICE", "Unknown command: " + this.commandEdit.Text); break;
            }

            commandEdit.Text = "";
            commandEdit.Enabled = true;
            commandEdit.Focus();
        }

        // Commands

        private void ProcessNodeCommand(string[] command) 
        {
            // A bare "node" behaves like "node summary".
            if (command.Length > 1)
            {
                switch (command[1])
                {
                    case "summary": this.WriteNodeSummary(); break;
                    case "descriptions": this.CheckNodeDescriptions(); break;
                    case "add" : this.AddNode(command); break;
                    default: WriteLine("MICE", "Unknown command: " + this.commandEdit.Text); break;
                }
                
            }
            else
            {
                this.WriteNodeSummary();
            }
        }

        /// <summary>
        /// Raised by "node add NAME" with a new node of that class; the main window puts it into
        /// the open process.
        /// </summary>
        public event Action<Node> NodeAddRequested;

        /// <summary>
        /// Looks the name up among the keys of TypeDictionary.NodeDictionary and creates the mapped
        /// type through its parameterless constructor; the node goes only to NodeAddRequested
        /// subscribers, and with none attached it is dropped while the "Adding node" message still
        /// prints.
        /// </summary>
        private void AddNode(string[] command)
        {
            // The command line was lower-cased, so class names are matched without regard to case,
            // e.g. "node add nodeimagecreate".
            string name = string.Join(" ", command.Skip(2)).Trim();
            // The first key whose lower-cased form equals the name is taken, so keys that differ
            // only in case resolve to whichever the dictionary enumerates first.
            string key = Mice.Types.TypeDictionary.NodeDictionary.Keys.FirstOrDefault(k => k.ToLower() == name);
            if (key == null)
            {
                WriteLine("MICE", "Unknown node: " + name);
                return;
            }
            NodeAddRequested?.Invoke((Node)Activator.CreateInstance(Mice.Types.TypeDictionary.NodeDictionary[key]));
            WriteLine("MICE", "Adding node: " + key);
        }

        private void CheckLicense()
        {
            // Licensing
            this.WriteLine("License", "Licensed to: " + Rennovia.Licensing.LicenseManager.Name);
            var licKey = Rennovia.Licensing.LicenseManager.GetLicenseKey();
            // Shows the first 21 characters of the key followed by a fixed masked suffix.
            this.WriteLine("License", "Key: " + licKey.Substring(0, 21) + "******-******-******");
            this.WriteLine("License", "Expires: " + Rennovia.Licensing.LicenseManager.Expires.ToString());
            this.WriteLine("License", "Features: " + Rennovia.Licensing.LicenseManager.GetFeaturesString());
        }

        // Check Node Descriptions
        private void CheckNodeDescriptions()
        {
            // Every check runs on freshly constructed instances, so it reflects each node type's
            // defaults.
            var allNodes = this.GetAllNodes();

            foreach (var node in allNodes)
            {
                // Node Tooltips (Descriptions)
                if (node.ToolTip.Trim().Equals("No description available."))
                {
                    // Findings are buffered and flushed once after the loop, so the whole report
                    // appears in a single memo update.
                    this.WriteLineBuffer("Missing Node Description", "'" + node.GetType().ToString() + "'");
                }

                // Node Properties
                foreach (PropertyDescriptor p in node.GetProperties())
                {
                    // Only browsable properties are checked; a description that is null, empty or
                    // whitespace counts as missing.
                    if (p.IsBrowsable)
                    {
                        if ((p.Description == null) || (p.Description.Trim().Length == 0))
                        {
                            this.WriteLineBuffer("Missing Description", "'" + node.GetType().ToString() + "' Property: '" + p.Name + "'");
                        }
                    }
                }
            }
            this.Flush();
        }

        private void WriteNodeSummary()
        {
            this.WriteLine("Node Summary", "Starting..");
            // Counts nodes per NodeType, adding a key with 0 the first time a type is seen.
            Dictionary<Node.NodeTypes, int> nodeTypes = new Dictionary<Node.NodeTypes, int>();
            int hiddenNodesCount = 0;

            List< Node> nodes = GetAllNodes();
            // Sanity warnings are flushed here, so they appear after "Starting.." and before the
            // counts.
            CheckSanity(nodes);

            foreach (Node node in nodes)
            {
                // Nodes with AllowInMenu false are counted as hidden but still included in
                // Available Nodes and in their type count.
                if (!node.AllowInMenu)
                    hiddenNodesCount++;

                if (!nodeTypes.ContainsKey(node.NodeType))
                    nodeTypes.Add(node.NodeType, 0);

                nodeTypes[node.NodeType]++;
            }

            this.WriteLine("Node Summary", "Available Nodes: " + nodes.Count);
            this.WriteLine("Node Summary", "Hidden Nodes: " + hiddenNodesCount);
            foreach (KeyValuePair<Node.NodeTypes, int> item in nodeTypes)
            {
                this.WriteLine("Node Summary", item.Key + ": " + item.Value);
            }
            this.WriteLine("Node Summary", "Stopping..");
        }

        /// <summary>
        /// Creates one instance of every concrete Node subclass in every loaded assembly through its
        /// parameterless constructor. Constructor-less subclasses, or an assembly whose types can't
        /// load, make this throw.
        /// </summary>
        private List<Node> GetAllNodes()
        {
            // Find all Node classes defined in all loaded Assemblies
            List<Node> Nodes = new List<Node>();
            IEnumerable<Assembly> Assemblies = AppDomain.CurrentDomain.GetAssemblies();

            foreach (Assembly assembly in Assemblies)
            {
                Type[] Types2 = assembly.GetTypes();

                foreach (Type T in Types2)
                {
                    // IsSubclassOf excludes Node itself and abstract subclasses are skipped, so
                    // only concrete derived types are instantiated.
                    if (T.IsSubclassOf(typeof(Node)) && !T.IsAbstract)
                    {
                        // Instantiate Node objects
                        var obj = Activator.CreateInstance(T) as Node;
                        Nodes.Add(obj);
                    }
                }
            }

            return Nodes;
        }

        /// <summary>
        /// For each node, display names of browsable, writable properties must be non-empty and
        /// unique; each violation is buffered as a warning and all are flushed together at the end.
        /// </summary>
        private void CheckSanity(List<Node> nodes)
        {
            foreach (Node node in nodes)
            {
                // Node Property Checks
                List<string> PropertyGridCategories = new List<string>();

                foreach (PropertyDescriptor p in node.GetProperties())
                {
                    if (p.IsBrowsable && !p.IsReadOnly)
                    {
                        // Gridview Category
                        String strCategory = p.DisplayName.Trim();

                        if ((strCategory == null) || (strCategory.Length == 0))
                        {
                            this.WriteLineBuffer("Sanity Check", "WARNING: Node type: '" + node.GetType().ToString() + "' Property: '" + p.Name + "' does not seem to have a display name.");
                        }

                        // The list is rebuilt per node, so duplicates are reported only within one
                        // node type; two writable properties both shown as "Size" give one
                        // warning, and a third gives another.
                        if (!PropertyGridCategories.Contains(strCategory))
                            PropertyGridCategories.Add(strCategory);
                        else
                        {
                            this.WriteLineBuffer("Sanity Check", "WARNING: Node type: '" + node.GetType().ToString() + "' has duplicate display names '" + strCategory + "'.");
                        }
                    }
                }
            }
            this.Flush();
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.commandEdit = new DevExpress.XtraEditors.TextEdit();
            this.console = new DevExpress.XtraEditors.MemoEdit();
            ((System.ComponentModel.ISupportInitialize)(this.commandEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.console.Properties)).BeginInit();
            this.SuspendLayout();
            // 
            // commandEdit
            // 
            this.commandEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.commandEdit.Location = new System.Drawing.Point(3, 477);
            this.commandEdit.Name = "commandEdit";
            this.commandEdit.Properties.Appearance.Font = new System.Drawing.Font("Consolas", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.commandEdit.Properties.Appearance.Options.UseFont = true;
            this.commandEdit.Size = new System.Drawing.Size(832, 20);
            this.commandEdit.TabIndex = 1;
            this.commandEdit.KeyDown += new System.Windows.Forms.KeyEventHandler(this.commandEdit_KeyDown);
            // 
            // console
            // 
            this.console.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.console.Location = new System.Drawing.Point(3, 3);
            this.console.Name = "console";
            this.console.Properties.AcceptsReturn = false;
            this.console.Properties.AllowFocused = false;
            this.console.Properties.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.True;
            this.console.Properties.Appearance.Font = new System.Drawing.Font("Consolas", 11F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.console.Properties.Appearance.Options.UseFont = true;
            this.console.Properties.ReadOnly = true;
            this.console.Size = new System.Drawing.Size(832, 471);
            this.console.TabIndex = 2;
            // 
            // ConsoleControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.console);
            this.Controls.Add(this.commandEdit);
            this.DoubleBuffered = true;
            this.Name = "ConsoleControl";
            this.Size = new System.Drawing.Size(838, 500);
            ((System.ComponentModel.ISupportInitialize)(this.commandEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.console.Properties)).EndInit();
            this.ResumeLayout(false);

        }
        #endregion
    }
}
