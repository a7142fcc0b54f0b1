/*
 * Implements the shared behaviour of a node in a visual data-flow graph: it keeps named input and
 * output ports, tracks run status, runs its abstract Evaluate under licence checks and timing, and
 * saves and loads itself as XML. Ports link to ports on other nodes, and several methods walk
 * those links downstream breadth-first to invalidate results, to reject cyclic connections, or to
 * decide when outputs can be released. Editable properties can be turned into extra inputs ("field
 * inputs"), whose values are copied from the connected ports into the properties just before
 * Evaluate runs. Settings come either from the NodeSettings collection or, when that is empty,
 * from reflection over the node's property descriptors. Layout rectangles, bitmaps and the
 * Redrawing flag hold the drawing state that the canvas reads.
 */
using System;
using System.Drawing;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Xml;
using System.Diagnostics;
using System.Windows.Forms;
using System.Xml.Linq;
using Extreme.Mathematics;
using Extreme.DataAnalysis;
using Rennovia;
using Mice.Types;
using Mice.Utility.Plugin;
using Newtonsoft.Json.Linq;
using Extreme.Statistics;
using System.Threading;
using Microsoft.ML.Transforms.Image;
using Rennovia.Licensing;
using System.Windows.Forms.VisualStyles;
using LicenseManager = Rennovia.Licensing.LicenseManager;

namespace Mice.Nodes {
    /// <summary>
    /// Base class for every node kind; subclasses supply Evaluate and declare their ports, usually
    /// in their constructors, using the AddInput and AddOutput helpers below.
    /// </summary>
    internal abstract class Node : IDisposable {

        public delegate void ChangedEventHandler(object sender, EventArgs e);
        /// <summary>
        /// Signature of NodeEvent; the NodeEventArgs it carries holds a command and free
        /// parameters, built by InvokeNodeEvent.
        /// </summary>
        public delegate void NodeEventHandler(Node sender, NodeEventArgs e);

        [Browsable(false), ReadOnly(true)]
        public enum NodeStatus {
            Idle, Running, Ready, InputsNotReady
        }

        [Browsable(false), ReadOnly(true)]
        public enum NodeTypes {
            Normal, Import, Export, Repeater, Micro, Value, Plugin, MachineLearning
        }

        [Browsable(false), ReadOnly(true)]
        public Rectangle BoundingBox;

        [Browsable(false), ReadOnly(true)]
        public Rectangle InflatedBoundingBox;

        [Browsable(false), ReadOnly(true)]
        public Rectangle BoundingBoxErrorIcon;

        [Browsable(false), ReadOnly(true)]
        public Rectangle BoundingBoxRuntimeIcon;

        [Browsable(false), ReadOnly(true)]
        private Color fillColor;

        /// <summary>
        /// Shared random source used by NewID for every node instance.
        /// </summary>
        private static ThreadSafeRandom random = new ThreadSafeRandom();
        private static char[] chars = "abcdefABCDEF0123456789".ToCharArray();

        private string runErrorMessage;
        private string customTooltip;
        /// <summary>
        /// Percentage added by ProgressStep, set by SetMaxProgressSteps.
        /// </summary>
        private double progressStep;
        /// <summary>
        /// Raw progress, which may exceed 100; the RunProgress getter clamps it.
        /// </summary>
        private double runProgress;
        private string description;
        private bool loadingSettings;

        /// <summary>
        /// Does the node's work when called from Run; it reads inputs, fills outputs and may throw,
        /// and Run turns any exception into RunError and RunErrorMessage.
        /// </summary>
        public abstract void Evaluate();

        [Browsable(false), ReadOnly(true)]
        public MiceProcess Parent { get; set; }

        [Browsable(false), ReadOnly(true)]
        public string Name { get; set; }


        [Browsable(false), ReadOnly(true)]
        public List<string> References { get; set; }

        [Browsable(false), ReadOnly(true)]
        public List<string> Authors { get; set; }

        [Browsable(false), ReadOnly(true)]
        public NodeTypes NodeType { get; set; }

        [Browsable(false), ReadOnly(true)]
        public string Description {
            get {
                return description;
            }
            set {
                Redrawing = true;
                description = value;
            }
        }

        [Browsable(false), ReadOnly(true)]
        public string ToolTip { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool AllowInMenu { get; set; }

        [Browsable(false), ReadOnly(true)]
        public NodeStatus Status { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Color FillColor {
            get {
                return this.fillColor;
            }
            set {
                this.fillColor = value;
                // Edge colour is each channel halved and truncated, e.g. (70,70,70) gives
                // (35,35,35).
                this.EdgePen = new Pen(Color.FromArgb((int)(this.fillColor.R * 0.5), (int)(this.fillColor.G * 0.5), (int)(this.fillColor.B * 0.5)));


                // Largest factor that scales the colour until its brightest channel reaches 255; a
                // zero channel gives infinity, which Min ignores unless every channel is zero.
                double multiplier = (new[] { 255.0 / this.fillColor.R, 255.0 / this.fillColor.G, 255.0 / this.fillColor.B }).Min();
                // Only pure black yields infinity here; a zero multiplier then keeps the selection
                // colour black before the blend below.
                if (double.IsInfinity(multiplier)) {
                    multiplier = 0;
                }
                // Scaled colour, truncated per channel; e.g. (51,102,0) uses multiplier 2.5 and
                // becomes (127,255,0).
                this.SelectedColor = Color.FromArgb((int)(this.fillColor.R * multiplier), (int)(this.fillColor.G * multiplier), (int)(this.fillColor.B * multiplier));
                // Moves each channel halfway toward 255 with integer division; continuing the
                // example, (127,255,0) becomes (191,255,127).
                this.SelectedColor = Color.FromArgb(this.SelectedColor.R + ((255 - this.SelectedColor.R) / 2), this.SelectedColor.G + ((255 - this.SelectedColor.G) / 2), this.SelectedColor.B + ((255 - this.SelectedColor.B) / 2));
            }
        }

        [Browsable(false), ReadOnly(true)]
        public Pen EdgePen { get; private set; }

        [Browsable(false), ReadOnly(true)]
        public Color SelectedColor { get; private set; }

        [Browsable(false), ReadOnly(true)]
        public String ID { get; private set; }

        [Browsable(false), ReadOnly(true)]
        public Dictionary<string, NodeIO> Inputs { get; protected set; }

        [Browsable(false), ReadOnly(true)]
        public Dictionary<string, NodeIO> Outputs { get; protected set; }

        [Browsable(false), ReadOnly(true)]
        public bool IsSelected { get; set; }


        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapDropShadow { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapSelected { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapBase { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapSimple { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapMicroIcon { get; set; }

        [Browsable(false), ReadOnly(true)]
        public string MicroIcon { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapValueOperator { get; set; }

        [Browsable(false), ReadOnly(true)]
        public Bitmap BitmapValue { get; set; }

        [Browsable(false), ReadOnly(true)]
        public double RunProgress {
            get {
                if (this.runProgress >= 100) {
                    return 100;
                }
                return this.runProgress;
            }
            private set {
                this.runProgress = value;
            }
        }

        [Browsable(false), ReadOnly(true)]
        public bool RunError { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool RunErrorDraw { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool RuntimeMessageDraw { get; set; }

        [Browsable(false), ReadOnly(true)]
        public int OutputOffset { get; set; }

        /// <summary>
        /// Set by Run when an abort was requested during evaluation; cleared at the start of each
        /// run.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool Aborted { get; protected set; }

        /// <summary>
        /// Request flag set by Abort; Evaluate implementations can poll it, and SetAllOutputsReady
        /// does nothing while it is set.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool Aborting { get; protected set; }

        [Browsable(false), ReadOnly(true)]
        public string RunErrorMessage {
            get {
                return this.runErrorMessage;
            }
            set {
                this.runErrorMessage = value;
            }
        }

        [Browsable(false), ReadOnly(true)]
        public string RuntimeMessage { get; protected set; }

        /// <summary>
        /// Shown in the property grid under Information and editable there.
        /// </summary>
        [DisplayName("Run Single"), Category("Information"), Browsable(true), ReadOnly(false), Description("If enabled this node will only execute when all other possible nodes have executed, this is useful for resource heavy nodes.")]
        public bool RunSingle { get; set; }

        /// <summary>
        /// Filled by Run with the Stopwatch's elapsed TimeSpan as text.
        /// </summary>
        [DisplayName("Last Runtime"), Category("Information"), Browsable(true), ReadOnly(true), Description("The time it took for this node to evaluate.")]
        public string ExecutionTime { get; set; }

        [Browsable(false), ReadOnly(true)]
        public string NodeVersion { get; set; }

        /// <summary>
        /// Licence features this node needs; IsLicensed checks them all before Run calls Evaluate.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public HashSet<LicenseManager.LicenseFeature> Features { get; protected set; }

        /// <summary>
        /// Set by Redraw, by the Description setter and by IO changes; reading or clearing it is
        /// left to the drawing code.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool Redrawing { get; set; }

        /// <summary>
        /// Names of properties currently exposed as field inputs, matched against property display
        /// names; saved in the FI attribute.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public List<string> InputAttributes { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool AllowParameterInputs { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool LoadError { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool HasRuntimeMessage { get; protected set; }

        /// <summary>
        /// True after GarbageCollect has run; reset by Run and Invalidate.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool GarbageCollected { get; protected set; }

        /// <summary>
        /// When true, GarbageCollect keeps the output data but still sets GarbageCollected.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public bool DisableGarbageCollection { get; set; }

        [Browsable(false), ReadOnly(true)]
        public bool HasCustomTooltip { get; protected set; }

        [Browsable(false), ReadOnly(true)]
        public string CustomTooltip {
            get {
                return this.customTooltip;
            }
            set {
                // Any assignment, even of an empty string, marks the tooltip as custom.
                this.HasCustomTooltip = true;
                this.customTooltip = value;
            }
        }

        [Browsable(false), ReadOnly(true)]
        public bool IsLeaf {
            get {
                foreach (NodeIO output in this.Outputs.Values) {
                    if (output.HasConnectedNodes()) {
                        return false;
                    }
                }
                return true;
            }
        }

        /// <summary>
        /// Declared settings; when it has entries, saving, loading and cloning go through it
        /// instead of reflection over properties.
        /// </summary>
        [Browsable(false), ReadOnly(true)]
        public NodeSettings Settings { get; protected set; }

        public event NodeEventHandler NodeEvent;
        public event ChangedEventHandler EvaluationStarted;
        public event ChangedEventHandler EvaluationEnded;
        public event ChangedEventHandler OutputsReady;
        public event ChangedEventHandler Disposing;
        public event ChangedEventHandler Invalidated;

        /// <summary>
        /// Builds a node with a fresh ID, empty port maps and defaults; the FillColor assignment
        /// also creates EdgePen and SelectedColor, so it must precede any drawing.
        /// </summary>
        public Node() {
            this.ID = NewID();
            this.Inputs = new Dictionary<string, NodeIO>();
            this.Outputs = new Dictionary<string, NodeIO>();
            this.Settings = new NodeSettings();
            // Routes every change in the settings collection to the virtual SettingChanged, which
            // by default invalidates this node and all nodes downstream.
            this.Settings.SettingChanged += SettingChanged;
            this.IsSelected = false;
            this.RunError = false;
            this.RunProgress = 0.0;
            this.Name = "No Name";
            this.RunErrorMessage = "";
            this.RuntimeMessage = "";
            this.OutputOffset = 0;
            this.Aborted = false;
            this.Aborting = false;
            this.ExecutionTime = "00:00:00.0000000";

            this.NodeVersion = "0.0";
            this.Description = "";
            this.ToolTip = "No description available.";
            this.NodeType = NodeTypes.Normal;

            this.FillColor = Color.FromArgb(70, 70, 70);

            this.AllowInMenu = true;

            this.InputAttributes = new List<string>();
            this.AllowParameterInputs = true;

            this.References = new List<string>();
            this.Authors = new List<string>();

            this.LoadError = false;
            this.customTooltip = "";

            // Licensing
            this.Features = new HashSet<LicenseManager.LicenseFeature>();

            this.Redraw();
        }

        /// <summary>
        /// Adds one licence feature; the HashSet keeps each feature once.
        /// </summary>
        public void AddLicenseFeature(LicenseManager.LicenseFeature feature) {
            if(!this.Features.Contains(feature)) {
                this.Features.Add(feature);
            }
        }

        /// <summary>
        /// Adds several licence features at once, each kept once, e.g. two identical arguments
        /// leave a single entry.
        /// </summary>
        public void AddLicenseFeature(params LicenseManager.LicenseFeature[] features) {
            foreach(LicenseManager.LicenseFeature feature in features) {
                if(!this.Features.Contains(feature)) {
                    this.Features.Add(feature);
                }
            }
        }

        public bool IsLicensed() {
            return LicenseManager.IsLicensed(this.Features);
        }

        /// <summary>
        /// Event adapter that unwraps the setting from the event arguments.
        /// </summary>
        private void SettingChanged(object sender, SettingChangedEventArgs e) {
            this.SettingChanged(e.Setting);
        }

        /// <summary>
        /// Subclasses override this to react to a specific setting; the base reaction discards this
        /// node's results and those of every node downstream.
        /// </summary>
        public virtual void SettingChanged(NodeSetting setting) { this.Invalidate(); }

        /// <summary>
        /// Builds a 16-character ID by drawing characters at random from the static character
        /// table.
        /// </summary>
        public static string NewID() {
            char[] buffer = new char[16];
            for (int i = 0; i < 16; i++) {
                buffer[i] = chars[random.Next(chars.Length - 1)];
            }
            return new string(buffer);
        }

        /// <summary>
        /// Raises Disposing first so listeners still see the ports, then disposes and drops every
        /// port, the cached bitmaps and the edge pen.
        /// </summary>
        public void Dispose() {
            Disposing?.Invoke(this, EventArgs.Empty);
            foreach (NodeIO input in Inputs.Values) {
                input.Dispose();
            }

            foreach (NodeIO output in Outputs.Values) {
                output.Dispose();
            }

            this.Inputs.Clear();
            this.Outputs.Clear();

            this.DisposeBitmaps();

            if (this.EdgePen != null) {
                this.EdgePen.Dispose();
            }
        }

        /// <summary>
        /// Disposes each cached bitmap and sets its reference to null, so a second call finds
        /// nothing left to dispose.
        /// </summary>
        public void DisposeBitmaps() {
            if (this.BitmapBase != null) {
                this.BitmapBase.Dispose();
                this.BitmapBase = null;
            }

            if (this.BitmapDropShadow != null) {
                this.BitmapDropShadow.Dispose();
                this.BitmapDropShadow = null;
            }

            if (this.BitmapMicroIcon != null) {
                this.BitmapMicroIcon.Dispose();
                this.BitmapMicroIcon = null;
            }

            if (this.BitmapSelected != null) {
                this.BitmapSelected.Dispose();
                this.BitmapSelected = null;
            }

            if (this.BitmapSimple != null) {
                this.BitmapSimple.Dispose();
                this.BitmapSimple = null;
            }

            if (this.BitmapValue != null) {
                this.BitmapValue.Dispose();
                this.BitmapValue = null;
            }

            if (this.BitmapValueOperator != null) {
                this.BitmapValueOperator.Dispose();
                this.BitmapValueOperator = null;
            }
        }

        /// <summary>
        /// Raises NodeEvent with the given command and parameters; does nothing when no handler is
        /// attached.
        /// </summary>
        public void InvokeNodeEvent(NodeEventArgs.NodeEventCommand command, params object[] parameters) {
            NodeEvent?.Invoke(this, new NodeEventArgs(command, parameters));
        }

        /// <summary>
        /// Same as the overload above with an empty parameter array.
        /// </summary>
        public void InvokeNodeEvent(NodeEventArgs.NodeEventCommand command) {
            NodeEvent?.Invoke(this, new NodeEventArgs(command, new object[0]));
        }

        /// <summary>
        /// Switches a property between editable value and input port: a new name becomes a field
        /// input, a listed name goes back to being a plain property.
        /// </summary>
        public void ToggleFieldToInput(string field) {
            // An empty name is ignored; loading produces one from the trailing semicolon of the FI
            // attribute.
            if (field.Length > 0) {
                // Every input loses its links, not only the toggled one, because the port set is
                // rebuilt below.
                this.DisconnectInputs();
                // Takes all current field inputs out of the port map so RebuildFieldInputs can add
                // them again in sorted order.
                this.RemoveFieldInputs();

                if (!InputAttributes.Contains(field)) {
                    InputAttributes.Add(field);
                } else {
                    // Turning a string field back into a property clears the value that had been
                    // fed through the port.
                    PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                    foreach (PropertyDescriptor prop in props) {
                        if (prop.PropertyType == typeof(string) && prop.DisplayName.Equals(field)) {
                            prop.SetValue(this, string.Empty);
                            // Throws if the property's setter did not keep the empty string, and
                            // the name then stays in InputAttributes.
                            if (!prop.GetValue(this).Equals(string.Empty)) {
                                throw new Exception("String descriptor could not be cleared.");
                            }
                        }
                    }
                    InputAttributes.Remove(field);
                }
                RebuildFieldInputs();
            }
        }

        /// <summary>
        /// Reads a setting by name from the settings collection and casts it to T.
        /// </summary>
        public T GetSetting<T>(string name) {
            return (T)Settings[name];
        }

        /// <summary>
        /// Full form that the other AddSetting overloads end in; returns the created setting.
        /// </summary>
        public NodeSetting AddSetting<T>(string name, object defaultValue, string displayName, string category, string description, bool isBrowsable, bool isReadonly) {
            return Settings.AddSetting<T>(name, defaultValue, displayName, category, description, isBrowsable, isReadonly);
        }

        public NodeSetting AddSetting<T>(string name, object defaultValue, string displayName, string category, string description) {
            // Browsable and editable by default.
            return this.AddSetting<T>(name, defaultValue, displayName, category, description, true, false);
        }

        public NodeSetting AddSetting<T>(string name, T defaultValue, string displayName, string category) {
            // Description defaults to "No description available.".
            return this.AddSetting<T>(name, defaultValue, displayName, category, "No description available.");
        }

        public NodeSetting AddSetting<T>(string name, T defaultValue, string displayName) {
            // Category defaults to "Settings".
            return this.AddSetting<T>(name, defaultValue, displayName, "Settings");
        }

        public NodeSetting AddSetting<T>(string name, T defaultValue) {
            // Display name defaults to the setting name itself.
            return this.AddSetting<T>(name, defaultValue, name, "Settings");
        }

        public NodeSetting AddHiddenSetting<T>(string name, T value) {
            // Not browsable, so hidden from the property grid but still saved, loaded and cloned.
            return this.AddSetting<T>(name, value, name, "Settings", "No description available.", false, false);
        }

        public NodeSetting AddReadOnlySetting<T>(string name, T value, string displayName, string category, string description) {
            // Not browsable and read-only.
            return this.AddSetting<T>(name, value, displayName, category, description, false, true);
        }

        /// <summary>
        /// Property descriptors of the runtime type, which the reflection-based save, load and
        /// clone paths walk.
        /// </summary>
        public PropertyDescriptorCollection GetProperties() {
            return TypeDescriptor.GetProperties(this);
        }

        /// <summary>
        /// Copies the remaining regular inputs into a fresh dictionary, adds field inputs after
        /// them, and invalidates downstream results.
        /// </summary>
        private void RebuildFieldInputs() {
            Dictionary<string, NodeIO> ioSet = this.Inputs;

            this.Inputs = new Dictionary<string, NodeIO>();

            foreach (KeyValuePair<string, NodeIO> item in ioSet) {
                this.Inputs.Add(item.Key, item.Value);
            }

            AddFieldInputs();
            this.Invalidate();
            Redraw();
        }

        /// <summary>
        /// Removes each port named in InputAttributes; names that have no port are skipped by
        /// Dictionary.Remove.
        /// </summary>
        private void RemoveFieldInputs() {
            foreach (String s in this.InputAttributes) {
                this.Inputs.Remove(s);
            }
        }

        /// <summary>
        /// Sorts InputAttributes and adds one required single-link port per listed property whose
        /// type is supported.
        /// </summary>
        public void AddFieldInputs() {
            this.InputAttributes.Sort();

            PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

            for (int i = 0; i < this.InputAttributes.Count; i++) {
                foreach (PropertyDescriptor prop in props) {
                    // Match is by display name, so InputAttributes holds display names.
                    if (prop.DisplayName.Equals(InputAttributes[i])) {
                        // Numeric properties all get a double port; SetFieldInputValues casts the
                        // value back to int or float.
                        if (prop.PropertyType == typeof(double) || prop.PropertyType == typeof(float) || prop.PropertyType == typeof(int)) {
                            this.Inputs.Add(prop.DisplayName, new NodeIO(prop.DisplayName, typeof(double), this, 1, 1, true));
                        } else if (prop.PropertyType == typeof(string) || prop.PropertyType == typeof(bool)) {
                            this.Inputs.Add(prop.DisplayName, new NodeIO(prop.DisplayName, prop.PropertyType, this, 1, 1, true));
                        } else if (prop.PropertyType == typeof(PathString) || prop.PropertyType == typeof(FileString)) {
                            this.Inputs.Add(prop.DisplayName, new NodeIO(prop.DisplayName, typeof(string), this, 1, 1, true));
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies the values arriving on field-input ports into their properties; Run calls it
        /// right before Evaluate so Evaluate sees current upstream values.
        /// </summary>
        private void SetFieldInputValues() {
            if (this.InputAttributes.Count > 0) {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                foreach (string attr in this.InputAttributes) {
                    foreach (PropertyDescriptor prop in props) {
                        if (prop.DisplayName.Equals(attr)) {
                            if (prop.PropertyType == typeof(int)) {
                                // The cast truncates toward zero, e.g. 3.7 arrives as 3 and -2.9
                                // as -2.
                                prop.SetValue(this, (int)Inputs[attr].GetValue<double>());
                            } else if (prop.PropertyType == typeof(float)) {
                                prop.SetValue(this, (float)Inputs[attr].GetValue<double>());
                            } else if (prop.PropertyType == typeof(double)) {
                                prop.SetValue(this, Inputs[attr].GetValue<double>());
                            } else if (prop.PropertyType == typeof(PathString)) {
                                prop.SetValue(this, new PathString(NodeIO.GetRawConnectedValue(Inputs[attr]).ToString()));
                            } else if (prop.PropertyType == typeof(FileString)) {
                                prop.SetValue(this, new FileString(NodeIO.GetRawConnectedValue(Inputs[attr]).ToString()));
                            } else {
                                // String and bool ports pass their raw connected value straight to
                                // the property.
                                prop.SetValue(this, NodeIO.GetRawConnectedValue(Inputs[attr]));
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Removes every link on each input; the links on the far-side outputs are handled by
        /// NodeIO.DisconnectAll.
        /// </summary>
        public void DisconnectInputs() {
            foreach (NodeIO input in Inputs.Values) {
                input.DisconnectAll();
            }
        }

        public void DisconnectOutputs() {
            foreach (NodeIO output in Outputs.Values) {
                output.DisconnectAll();
            }
        }

        public void Disconnect() {
            DisconnectInputs();
            DisconnectOutputs();
        }

        /// <summary>
        /// Unlinks inputs before disposing them so no output keeps a link to a disposed port.
        /// </summary>
        public void RemoveInputs() {
            DisconnectInputs();
            foreach (NodeIO input in Inputs.Values) {
                input.Dispose();
            }
            Inputs.Clear();
            Redraw();
        }

        /// <summary>
        /// Same as RemoveInputs for the output side.
        /// </summary>
        public void RemoveOutputs() {
            DisconnectOutputs();
            foreach (NodeIO output in Outputs.Values) {
                output.Dispose();
            }
            Outputs.Clear();
            Redraw();
        }

        public void RemoveAllIO() {
            this.RemoveInputs();
            this.RemoveOutputs();
            this.Inputs.Clear();
            this.Outputs.Clear();
            this.Redraw();
        }

        /// <summary>
        /// Nodes fed by this node's outputs, each listed once even when linked through several
        /// ports.
        /// </summary>
        public List<Node> GetConnectedOutputNodes() {
            List<Node> nodes = new List<Node>();

            foreach (NodeIO output in this.Outputs.Values) {
                foreach (NodeIO connected in output.ConnectedNodes) {
                    nodes.Add(connected.Parent);
                }
            }

            return nodes.Distinct().ToList();
        }

        /// <summary>
        /// Nodes feeding this node's inputs, each listed once.
        /// </summary>
        public List<Node> GetConnectedInputNodes() {
            List<Node> nodes = new List<Node>();

            foreach (NodeIO input in this.Inputs.Values) {
                foreach (NodeIO connected in input.ConnectedNodes) {
                    nodes.Add(connected.Parent);
                }
            }

            return nodes.Distinct().ToList();
        }

        /// <summary>
        /// Upstream and downstream neighbours together; a node that is both appears once.
        /// </summary>
        public List<Node> GetConnectedNodes() {
            List<Node> nodes = new List<Node>();

            nodes.AddRange(this.GetConnectedInputNodes());
            nodes.AddRange(this.GetConnectedOutputNodes());

            return nodes.Distinct().ToList();
        }

        /// <summary>
        /// Looks up ports created by AddNumberedInput, e.g. (" Value ", 2) looks for "Value 2";
        /// throws when it is absent.
        /// </summary>
        public NodeIO GetNumberedInput(string name, int number) {
            string lookup = name.Trim() + " " + number.ToString();

            if (this.Inputs.ContainsKey(lookup)) {
                return this.Inputs[lookup];
            } else {
                throw new Exception("Could not find input '" + lookup + "'.");
            }
        }

        /// <summary>
        /// Output counterpart of GetNumberedInput with the same key format.
        /// </summary>
        public NodeIO GetNumberedOutput(string name, int number) {
            string lookup = name.Trim() + " " + number.ToString();

            if (this.Outputs.ContainsKey(lookup)) {
                return this.Outputs[lookup];
            } else {
                throw new Exception("Could not find output '" + lookup + "'.");
            }
        }

        /// <summary>
        /// Keys the port by its own Name and makes this node its parent; a duplicate name makes
        /// Dictionary.Add throw.
        /// </summary>
        public void AddInput(NodeIO io) {
            io.Parent = this;
            io.IsInput = true;
            this.Inputs.Add(io.Name, io);
            this.Redraw();
        }

        /// <summary>
        /// Keys the port by the given name and leaves its Parent as it was passed in.
        /// </summary>
        public void AddInput(string name, NodeIO io) {
            io.IsInput = true;
            this.Inputs.Add(name, io);
            this.Redraw();
        }

        /// <summary>
        /// MinInputs is checked by UpdateStatus, MaxInputs by CheckConnection when a link is
        /// dropped on the port.
        /// </summary>
        private void AddInput<T>(string name, int minInputs, int maxInputs) {
            this.Inputs.Add(name, new NodeIO(name, typeof(T), this, minInputs, maxInputs, true));
            this.Redraw();
        }

        public void AddInput<T>(string name) {
            // Exactly one link required.
            this.AddInput<T>(name, 1, 1);
        }

        public void AddInputMulti<T>(string name) {
            // At least one link, no upper limit.
            this.AddInput<T>(name, 1, int.MaxValue);
        }

        public void AddInputMulti<T>(string name, int minConnected) {
            this.AddInput<T>(name, minConnected, int.MaxValue);
        }

        public void AddInputOptional<T>(string name) {
            // Zero or one link; an unlinked optional input does not block UpdateStatus.
            this.AddInput<T>(name, 0, 1);
        }

        public void AddInputOptionalMulti<T>(string name) {
            this.AddInput<T>(name, 0, int.MaxValue);
        }

        public void AddInputOptionalMulti<T>(string name, int minConnected) {
            this.AddInput<T>(name, minConnected, int.MaxValue);
        }

        /// <summary>
        /// Key is the trimmed name, a space and the number, e.g. ("Layer", 3) gives "Layer 3".
        /// </summary>
        public void AddNumberedInput<T>(string name, int minInputs, int maxInputs, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), minInputs, maxInputs);
        }

        public void AddNumberedInput<T>(string name, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), 1, 1);
        }

        public void AddNumberedInputMulti<T>(string name, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), 1, int.MaxValue);
        }

        public void AddNumberedInputMulti<T>(string name, int minConnected, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), minConnected, int.MaxValue);
        }

        public void AddNumberedInputOptional<T>(string name, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), 0, 1);
        }

        public void AddNumberedInputOptionalMulti<T>(string name, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), 0, int.MaxValue);
        }

        public void AddNumberedInputOptionalMulti<T>(string name, int minConnected, int number) {
            this.AddInput<T>(name.Trim() + " " + number.ToString(), minConnected, int.MaxValue);
        }

        /// <summary>
        /// Keys the output by its Name, takes ownership and forces IsInput to false.
        /// </summary>
        public void AddOutput(NodeIO io) {
            io.Parent = this;
            io.IsInput = false;
            this.Outputs.Add(io.Name, io);
            this.Redraw();
        }

        /// <summary>
        /// Same as above but keyed by the given name.
        /// </summary>
        public void AddOutput(string name, NodeIO io) {
            io.Parent = this;
            io.IsInput = false;
            this.Outputs.Add(name, io);
            this.Redraw();
        }

        /// <summary>
        /// Output with MinInputs and MaxInputs both 1.
        /// </summary>
        public void AddOutput<T>(string name) {
            this.Outputs.Add(name, new NodeIO(name, typeof(T), this, 1, 1, false));
            this.Redraw();
        }

        /// <summary>
        /// Numbered output using the same key format as AddNumberedInput.
        /// </summary>
        public void AddNumberedOutput<T>(string name, int number) {
            this.Outputs.Add(name.Trim() + " " + number.ToString(), new NodeIO(name.Trim() + " " + number.ToString(), typeof(T), this, 1, 1, false));
            this.Redraw();
        }

        /// <summary>
        /// Writes one Node element: identity and layout attributes, then Inputs, Outputs and
        /// Settings children in that order, which LoadIOs relies on.
        /// </summary>
        public void SaveXML(System.Xml.XmlWriter writer) {
            writer.WriteStartElement("Node");
            WriteNodeBasicInfo(writer);
            WriteNodeIOs(writer);
            WriteNodeSettings(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Fast way of saving a node.
        /// </summary>
        /// <param name="writer"></param>
        public void SaveXMLFast(System.Xml.XmlWriter writer) {
            // Uses the same layout as SaveXML, but the settings step leaves field-input string
            // properties untouched.
            writer.WriteStartElement("Node");
            WriteNodeBasicInfo(writer);
            WriteNodeIOs(writer);
            WriteNodeSettingsFast(writer);
            writer.WriteEndElement();
        }

        /// <summary>
        /// Inputs must come before Outputs because LoadIOs reads them back by position.
        /// </summary>
        private void WriteNodeIOs(System.Xml.XmlWriter writer) {
            writer.WriteStartElement("Inputs");
            foreach (NodeIO io in Inputs.Values) {
                io.SaveXML(writer);
            }
            writer.WriteEndElement();

            writer.WriteStartElement("Outputs");
            foreach (NodeIO io in Outputs.Values) {
                io.SaveXML(writer);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Attributes: ID, short type name T, version V, position X and Y, and FI listing field
        /// inputs.
        /// </summary>
        private void WriteNodeBasicInfo(System.Xml.XmlWriter writer) {
            writer.WriteAttributeString("ID", ID.ToString());
            writer.WriteAttributeString("T", GetType().Name);
            writer.WriteAttributeString("V", NodeVersion);
            writer.WriteAttributeString("X", BoundingBox.X.ToString());
            writer.WriteAttributeString("Y", BoundingBox.Y.ToString());

            // Each non-empty name is followed by a semicolon, e.g. ["A","B"] gives "A;B;", which
            // splits back to ["A","B",""] on load.
            string fieldInputs = "";
            foreach (string s in this.InputAttributes) {
                if (s.Length > 0) {
                    fieldInputs = fieldInputs + s + ";";
                }
            }
            writer.WriteAttributeString("FI", fieldInputs);
        }

        /// <summary>
        /// Writes a catalogue entry for the node type: full type name, title, tooltip text, setting
        /// descriptions, authors and references.
        /// </summary>
        public void WriteNodeInfo(XmlWriter writer) {
            writer.WriteStartElement("Node");
            writer.WriteAttributeString("Type", this.GetType().ToString());
            writer.WriteAttributeString("Title", this.Name);
            writer.WriteAttributeString("Description", this.ToolTip);

            this.WriteNodeSettingsDescription(writer);

            writer.WriteStartElement("Authors");

            int count = 1;
            foreach (string author in this.Authors) {
                writer.WriteStartElement("Author");
                writer.WriteAttributeString("Name", author);
                writer.WriteEndElement();
                count += 1;
            }

            writer.WriteEndElement();

            count = 1;
            writer.WriteStartElement("References");
            foreach (string reference in this.References) {
                writer.WriteStartElement("Reference");
                writer.WriteAttributeString("Title", reference);
                writer.WriteEndElement();
                count += 1;
            }

            writer.WriteEndElement();
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes settings from NodeSettings when it has entries, otherwise one SN element per
        /// property not marked ReadOnly(true), with name N, text value V and I="1" for field
        /// inputs.
        /// </summary>
        private void WriteNodeSettingsFast(XmlWriter writer) {
            writer.WriteStartElement("Settings");

            if(Settings.Count > 0) {
                foreach(NodeSetting setting in Settings.GetProperties()) {
                    setting.Write(writer);
                }
            } else {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                foreach (PropertyDescriptor prop in props) {
                    // Properties without a ReadOnly attribute get the default, not read-only, so
                    // they are written.
                    if (!prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes)) {
                        object val = prop.GetValue(this);
                        writer.WriteStartElement("SN");
                        writer.WriteAttributeString("N", prop.Name);
                        // A null value is written as an empty V so loading still finds the
                        // attribute.
                        if (val != null) {
                            writer.WriteAttributeString("V", val.ToString());
                        } else {
                            writer.WriteAttributeString("V", "");
                        }
                        if (this.InputAttributes.Count > 0 && this.InputAttributes.Contains(prop.Name)) {
                            writer.WriteAttributeString("I", "1");
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Same output as WriteNodeSettingsFast, but on the reflection path string field inputs are
        /// first cleared on the live node so values fed by links are not saved.
        /// </summary>
        private void WriteNodeSettings(System.Xml.XmlWriter writer) {
            writer.WriteStartElement("Settings");

            if (Settings.Count > 0) {
                foreach (NodeSetting setting in Settings.GetProperties()) {
                    setting.Write(writer);
                }
            } else {

                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                if (this.InputAttributes.Count > 0) {
                    foreach (string attr in this.InputAttributes) {

                        foreach (PropertyDescriptor prop in props) {
                            if (prop.PropertyType == typeof(string) && prop.DisplayName.Equals(attr)) {
                                if (!prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes)) {
                                    prop.SetValue(this, string.Empty);
                                    // Throws if a setter refused the empty string; saving then
                                    // stops partway through the Settings element.
                                    if (!prop.GetValue(this).Equals(string.Empty)) {
                                        throw new Exception("String descriptor could not be cleared.");
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (PropertyDescriptor prop in props) {
                    if (!prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes)) {
                        object val = prop.GetValue(this);
                        writer.WriteStartElement("SN");
                        writer.WriteAttributeString("N", prop.Name);
                        if (val != null) {
                            writer.WriteAttributeString("V", val.ToString());
                        } else {
                            writer.WriteAttributeString("V", "");
                        }
                        if (this.InputAttributes.Count > 0 && this.InputAttributes.Contains(prop.Name)) {
                            writer.WriteAttributeString("I", "1");
                        }
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Writes name, display name, type and description of each setting; on the reflection path
        /// it clears string field inputs on the live node just as WriteNodeSettings does.
        /// </summary>
        private void WriteNodeSettingsDescription(System.Xml.XmlWriter writer) {
            writer.WriteStartElement("Settings");

            if (Settings.Count > 0) {
                foreach (NodeSetting setting in Settings.GetProperties()) {
                    setting.WriteDescription(writer);
                }
            } else {

                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                if (this.InputAttributes.Count > 0) {
                    foreach (string attr in this.InputAttributes) {

                        foreach (PropertyDescriptor prop in props) {
                            if (prop.PropertyType == typeof(string) && prop.DisplayName.Equals(attr)) {
                                if (!prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes)) {
                                    prop.SetValue(this, string.Empty);
                                    if (!prop.GetValue(this).Equals(string.Empty)) {
                                        throw new Exception("String descriptor could not be cleared.");
                                    }
                                }
                            }
                        }
                    }
                }

                foreach (PropertyDescriptor prop in props) {
                    if (!prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.Yes)) {
                        prop.GetValue(this);
                        writer.WriteStartElement("Setting");
                        writer.WriteAttributeString("Name", prop.Name.ToString());
                        writer.WriteAttributeString("DisplayName", prop.DisplayName.ToString());
                        writer.WriteAttributeString("Type", prop.PropertyType.ToString());
                        writer.WriteAttributeString("Description", prop.Description.ToString());
                        writer.WriteEndElement();
                    }
                }
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Only inputs write their links, so each link is saved once, from its receiving end.
        /// </summary>
        public virtual void WriteConnectionsXML(System.Xml.XmlWriter writer) {
            foreach (NodeIO io in Inputs.Values) {
                io.SaveConnectionsXML(writer);
            }
        }

        /// <summary>
        /// Loads the node XML, and generates a new ID for the node.
        /// </summary>
        /// <param name="node"></param>
        public bool LoadXML(System.Xml.XmlNode node) {
            // Loads basic info (with a fresh ID), then settings, then ports; settings come first
            // so the sanity check and subclasses see final property values.
            bool isCorrectVersion = LoadBasicInfoNewGuid(node);
            LoadSettings(node);
            LoadIOs(node);

            // Check sanity of loading, no field got skipped or extra added during loading
            if (isCorrectVersion) {
                // These three node types skip both the sanity check and the version check, so
                // LoadError keeps its earlier value for them.
                if (this.GetType() != typeof(NodePlugin) && this.GetType() != typeof(NodeTensorFlowModel) && GetType() != typeof(NodeONNXModel)) {
                    // LoadError is true when the stored properties and ports differ from what a
                    // fresh node of this type builds.
                    this.LoadError = !this.CheckSanity(node);
                }
            } else {
                if (this.GetType() != typeof(NodePlugin) && this.GetType() != typeof(NodeTensorFlowModel) && GetType() != typeof(NodeONNXModel)) {
                    // A stored version that differs from NodeVersion marks a load error without
                    // running the check.
                    this.LoadError = true;
                }
            }

            Redraw();
            // Returns true on failure, false on success.
            return this.LoadError;
        }

        /// <summary>
        /// Fast way of loading a node.
        /// </summary>
        /// <param name="node"></param>
        public void LoadXMLFast(System.Xml.XmlNode node) {
            // Keeps the stored ID and skips both the version and sanity checks.
            LoadBasicInfo(node);
            LoadSettings(node);
            LoadIOs(node);
            Redraw();
        }

        /// <summary>
        /// Builds a fresh node of the same type, applies the stored settings and field inputs to
        /// it, and returns true only if its properties and ports match this loaded node exactly by
        /// name and type, in both directions.
        /// </summary>
        private bool CheckSanity(XmlNode node) {
            // Requires a public parameterless constructor on the subclass.
            Node compareNode = (Node)Activator.CreateInstance(GetType());

            compareNode.LoadSettings(node);

            if (InputAttributes.Count > 0) {
                foreach (string attr in this.InputAttributes) {
                    try {
                        // Rebuilds the expected field-input ports; a failure counts as a mismatch
                        // rather than an exception.
                        compareNode.ToggleFieldToInput(attr);
                    } catch {
                        return false;
                    }
                }
            }

            // Every property of the fresh node must exist here with the same type.
            foreach (PropertyDescriptor prop in compareNode.GetProperties()) {
                bool found = false;
                foreach (PropertyDescriptor check in GetProperties()) {
                    if (check.Name.Equals(prop.Name) && check.PropertyType == prop.PropertyType) {
                        found = true;
                        break;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            // And every property here must exist on the fresh node, so extra or missing properties
            // both fail.
            foreach (PropertyDescriptor prop in GetProperties()) {
                bool found = false;
                foreach (PropertyDescriptor check in compareNode.GetProperties()) {
                    if (check.Name.Equals(prop.Name) && check.PropertyType == prop.PropertyType) {
                        found = true;
                        break;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            // Ports are compared by name and value type, inputs and outputs each in both
            // directions.
            foreach (NodeIO input in compareNode.Inputs.Values) {
                bool found = false;
                foreach (NodeIO check in this.Inputs.Values) {
                    if (check.Name.Equals(input.Name) && check.ValueType == input.ValueType) {
                        found = true;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            foreach (NodeIO output in compareNode.Outputs.Values) {
                bool found = false;
                foreach (NodeIO check in this.Outputs.Values) {
                    if (check.Name.Equals(output.Name) && check.ValueType == output.ValueType) {
                        found = true;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            foreach (NodeIO input in this.Inputs.Values) {
                bool found = false;
                foreach (NodeIO check in compareNode.Inputs.Values) {
                    if (check.Name.Equals(input.Name) && check.ValueType == input.ValueType) {
                        found = true;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            foreach (NodeIO output in this.Outputs.Values) {
                bool found = false;
                foreach (NodeIO check in compareNode.Outputs.Values) {
                    if (check.Name.Equals(output.Name) && check.ValueType == output.ValueType) {
                        found = true;
                    }
                }

                if (found == false) {
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Loads basic info and generates a new ID
        /// </summary>
        /// <param name="node"></param>
        private bool LoadBasicInfoNewGuid(System.Xml.XmlNode node) {
            // A new ID replaces the stored one; the port IDs loaded later keep their stored
            // values.
            ID = Node.NewID();
            // Only BoundingBox moves here; the other rectangles are left to the layout code. A
            // missing attribute makes the indexer return null and this read throws.
            BoundingBox.X = Int32.Parse(node.Attributes["X"].Value);
            BoundingBox.Y = Int32.Parse(node.Attributes["Y"].Value);

            // Replaces the field-input list; the trailing semicolon leaves an empty last entry
            // that later steps ignore.
            InputAttributes = node.Attributes["FI"].Value.Split(';').ToList();

            // True when the stored version equals this class's NodeVersion string.
            return NodeVersion.Equals(node.Attributes["V"].Value);
        }

        /// <summary>
        /// Loads basic info
        /// </summary>
        /// <param name="node"></param>
        private bool LoadBasicInfo(System.Xml.XmlNode node) {
            // Keeps the stored ID, unlike LoadBasicInfoNewGuid.
            ID = node.Attributes["ID"].Value;
            BoundingBox.X = Int32.Parse(node.Attributes["X"].Value);
            BoundingBox.Y = Int32.Parse(node.Attributes["Y"].Value);

            InputAttributes = node.Attributes["FI"].Value.Split(';').ToList();

            return NodeVersion.Equals(node.Attributes["V"].Value);
        }

        /// <summary>
        /// Applies the stored SN elements either to NodeSettings or, when it is empty, to
        /// properties looked up by name.
        /// </summary>
        private void LoadSettings(System.Xml.XmlNode node) {
            this.loadingSettings = true;
            if (Settings.Count > 0) {
                foreach (XmlNode setting in node["Settings"]) {
                    Settings.SetFromString(setting.Attributes["N"].Value, setting.Attributes["V"].Value);
                }
            } else {
                PropertyDescriptorCollection props = TypeDescriptor.GetProperties(this);

                foreach (XmlNode setting in node["Settings"]) {
                    // Stored names with no matching property are skipped.
                    PropertyDescriptor prop = props[setting.Attributes["N"].Value];
                    if (prop != null) {
                        // Most types convert from text through their TypeConverter; others are
                        // left at their defaults, except Type.
                        if (prop.Converter.CanConvertFrom(typeof(string))) {
                            prop.SetValue(this, prop.Converter.ConvertFromString(setting.Attributes["V"].Value));
                        } else if (prop.PropertyType == typeof(Type)) {
                            // Type.GetType only searches the calling assembly and the core library
                            // for a name without an assembly, so all loaded assemblies are scanned
                            // next.
                            Type type = Type.GetType(setting.Attributes["V"].Value);

                            if (type == null) {
                                foreach (System.Reflection.Assembly a in AppDomain.CurrentDomain.GetAssemblies()) {
                                    type = a.GetType(setting.Attributes["V"].Value);
                                    if (type != null) {
                                        break;
                                    }
                                }
                            }

                            // Stays null when no loaded assembly knows the type name.
                            prop.SetValue(this, type);
                        }
                    }
                }
            }
            this.loadingSettings = false;
        }

        /// <summary>
        /// Replaces all ports with those stored in the XML, restoring each port's ID, type and link
        /// limits; links are not restored here.
        /// </summary>
        private void LoadIOs(System.Xml.XmlNode node) {
            Inputs.Clear();
            Outputs.Clear();

            // First child is Inputs and second is Outputs, matching the order WriteNodeIOs writes
            // them; attributes are not child nodes.
            XmlNodeList inputs = node.ChildNodes[0].ChildNodes;
            for (int i = 0; i < inputs.Count; i++) {
                // The T attribute is a key into TypeDictionary.IoDictionary; an unknown key throws
                // KeyNotFoundException.
                Type inputType = TypeDictionary.IoDictionary[inputs[i].Attributes["T"].Value];
                NodeIO io = new NodeIO(inputs[i].Attributes["N"].Value, inputType, this, Int32.Parse(inputs[i].Attributes["MI"].Value), Int32.Parse(inputs[i].Attributes["MA"].Value), true);
                io.ID = inputs[i].Attributes["ID"].Value;
                Inputs.Add(io.Name, io);
            }

            XmlNodeList outputs = node.ChildNodes[1].ChildNodes;
            for (int i = 0; i < outputs.Count; i++) {
                Type outputType = TypeDictionary.IoDictionary[outputs[i].Attributes["T"].Value];
                NodeIO io = new NodeIO(outputs[i].Attributes["N"].Value, outputType, this, Int32.Parse(outputs[i].Attributes["MI"].Value), Int32.Parse(outputs[i].Attributes["MA"].Value), false);
                io.ID = outputs[i].Attributes["ID"].Value;
                Outputs.Add(io.Name, io);
            }
        }

        /// <summary>
        /// Divides 100 percent into equal steps, e.g. 4 steps gives 25 per ProgressStep; 0 steps
        /// gives infinity, so the first step shows 100.
        /// </summary>
        public void SetMaxProgressSteps(int steps) {
            this.progressStep = 100.0 / steps;
        }

        public void SetRunProgress(double progress) {
            this.RunProgress = progress;
        }

        /// <summary>
        /// Adds one step; the RunProgress getter caps the reported value at 100.
        /// </summary>
        public void ProgressStep() {
            this.RunProgress += this.progressStep;
        }

        /// <summary>
        /// Appends a line prefixed with the local time as HH:mm:ss, e.g. "14:03:07 done", separated
        /// from earlier lines by "\n\r".
        /// </summary>
        public void Log(string message) {
            if (RuntimeMessage.Length > 0) {
                RuntimeMessage += "\n\r";
            }

            RuntimeMessage += DateTime.Now.ToString("HH:mm:ss") + " " + message;
            HasRuntimeMessage = true;
        }

        public bool HasFeature(LicenseManager.LicenseFeature feature) {
            return this.Features.Contains(feature);
        }

        /// <summary>
        /// Returns a comma seperated string of all the features required to run this node.
        /// </summary>
        /// <returns></returns>
        public string GetFeaturesString() {
            return LicenseManager.GetFeaturesString(Features);
        }

        /// <summary>
        /// Multi thread friendly way of running a node
        /// </summary>
        public void Run() {
            if (Status == NodeStatus.Idle) {
                // Status changes to Running before any event so CheckConnection and UpdateStatus
                // treat the node as busy.
                Status = NodeStatus.Running;
                EvaluationStarted?.Invoke(this, EventArgs.Empty);

                Stopwatch st = new Stopwatch();

                Aborted = false;
                Aborting = false;
                RunProgress = 0;
                // Lowers the priority of the calling thread and does not restore it afterwards.
                Thread.CurrentThread.Priority = ThreadPriority.Lowest;
                RunError = false;
                RunErrorMessage = string.Empty;
                HasRuntimeMessage = false;
                GarbageCollected = false;
                RuntimeMessage = string.Empty;

                st.Start();

                // An unlicensed node never evaluates and reports the missing features as its run
                // error.
                if (IsLicensed()) {
                    try {
                        SetFieldInputValues();
                        Evaluate();
                    } catch (Exception x) {
                        RunError = true;
                        RunErrorMessage = x.Message;

                        // Extra items attached to the exception's Data are appended one per line
                        // to the message.
                        foreach (object value in x.Data.Values) {
                            RunErrorMessage += Environment.NewLine + value;
                        }
                    }
                } else {
                    RunError = true;
                    RunErrorMessage = "The current license is missing the following features to run this node: " + GetFeaturesString();
                }

                // An abort overrides any other error message, even when Evaluate finished
                // normally.
                if (Aborting) {
                    RunError = true;
                    RunErrorMessage = "User aborted evaluation";
                    Aborted = true;
                }

                st.Stop();

                ExecutionTime = st.Elapsed.ToString();

                // Status is set to Idle first because UpdateStatus leaves a Running node
                // unchanged.
                Status = NodeStatus.Idle;

                if (Outputs.Count > 0) {
                    this.UpdateStatus();
                } else {
                    // A node without outputs counts as Ready only after a run without error;
                    // otherwise it stays Idle.
                    if (!this.RunError) {
                        this.Status = NodeStatus.Ready;
                    }
                }
                EvaluationEnded?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Only requests an abort; Evaluate must check Aborting for it to take effect early.
        /// </summary>
        public void Abort() {
            this.Aborting = true;
        }

        /// <summary>
        /// Creates an unlinked copy of the same type with copied properties, settings, field-input
        /// names, position and port layout.
        /// </summary>
        public virtual Node Clone() {
            Node newNode = (Node)Activator.CreateInstance(this.GetType());

            if (NodeType == NodeTypes.Plugin) {
                // For plugin nodes the copy is set up from the plugin library when the PluginID
                // setting is found there.
                if (PluginManager.PluginLibrary.ContainsKey(this.GetSetting<string>("PluginID"))) {
                    (newNode as NodePlugin).Setup(PluginManager.PluginLibrary[this.GetSetting<string>("PluginID")]);
                }
            }

            PropertyDescriptorCollection PropertyDescriptors = TypeDescriptor.GetProperties(this);

            PropertyDescriptorCollection newPropertyDescriptors = TypeDescriptor.GetProperties(newNode);

            foreach (PropertyDescriptor prop in PropertyDescriptors) {
                // Only properties whose ReadOnly attribute is false (including those without one)
                // are copied.
                if (prop.Attributes[typeof(ReadOnlyAttribute)].Equals(ReadOnlyAttribute.No)) {
                    string name = prop.Name;
                    object originalValue = PropertyDescriptors[name].GetValue(this);
                    // Values that are not ICloneable, including null, are copied as they are.
                    // Cloneable values are copied through their Clone method.
                    if (!(originalValue is ICloneable)) {
                        newPropertyDescriptors[name].SetValue(newNode, originalValue);
                    } else {
                        ICloneable cloneable = (ICloneable)originalValue;
                        newPropertyDescriptors[name].SetValue(newNode, cloneable.Clone());
                    }
                }
            }

            foreach (NodeSetting setting in Settings.GetProperties()) {
                newNode.Settings.SetFromSetting(setting);
            }

            // Appended to the copy's list, which its constructor normally leaves empty.
            foreach (String attr in InputAttributes) {
                newNode.InputAttributes.Add(attr);
            }

            newNode.BoundingBox.X = BoundingBox.X;
            newNode.BoundingBox.Y = BoundingBox.Y;

            // Drops the ports the subclass constructor created and rebuilds them from this node's
            // ports, so field inputs and loaded ports carry over.
            newNode.Inputs.Clear();
            newNode.Outputs.Clear();

            foreach (NodeIO io in Inputs.Values) {
                newNode.AddInput(new NodeIO(io.Name, io.ValueType, newNode, io.MinInputs, io.MaxInputs, true));
            }

            foreach (NodeIO io in Outputs.Values) {
                // AddOutput forces IsInput to false, so the true passed here does not make these
                // inputs.
                newNode.AddOutput(new NodeIO(io.Name, io.ValueType, newNode, io.MinInputs, io.MaxInputs, true));
            }

            return newNode;
        }

        /// <summary>
        /// This will be executed when a node is placed in a MiceProcess.
        /// </summary>
        public virtual void InitialSetup() { }

        /// <summary>
        /// A normal node is ready when every linked upstream output is ready, so an input with no
        /// links never blocks; a Repeater needs only one ready linked output and is not ready
        /// without any links.
        /// </summary>
        public bool IsInputsReady() {
            if (this.NodeType != NodeTypes.Repeater) {
                foreach (NodeIO input in Inputs.Values) {
                    foreach (NodeIO connection in input.ConnectedNodes) {
                        if (!connection.IsReady) {
                            return false;
                        }
                    }
                }
                return true;
            } else {
                foreach (NodeIO io in Inputs.Values) {
                    foreach (var connection in io.ConnectedNodes) {
                        if (connection.IsReady) {
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// connection is a link between two nodes
        /// input is an input that is connected to an output
        /// output is the output connected to a connection
        /// </summary>
        /// <param name="ioNodes"></param>
        /// <param name="location"></param>
        /// <returns></returns>
        public NodeIO CheckConnection(List<NodeIO> ioNodes, Point location) {
            NodeIO input = this.IsInputHit(location);
            if (input != null) {
                Node currentNode = input.Parent;
                // Types are compared with the first dragged output only; capacity must fit, e.g.
                // MaxInputs 1 with no link and one dragged output gives 0 and passes, while an
                // existing link gives -1 and fails.
                if (input.ValueType == ioNodes[0].ValueType && input.MaxInputs - input.ConnectedNodes.Count - ioNodes.Count >= 0) {
                    foreach (NodeIO output in ioNodes) {
                        // Walks downstream from the target node; reaching the dragged output's own
                        // node would close a cycle, and a running node downstream must not be
                        // invalidated.
                        Queue<Node> DownstreamNodes = new Queue<Node>();
                        DownstreamNodes.Enqueue(input.Parent);

                        while (DownstreamNodes.Count > 0) {
                            currentNode = DownstreamNodes.Dequeue();

                            if (currentNode == output.Parent || currentNode.Status == Node.NodeStatus.Running) {
                                return null;
                            }
                            foreach (var item in currentNode.Outputs.Values) {
                                foreach (var subitem in item.ConnectedNodes) {
                                    DownstreamNodes.Enqueue(subitem.Parent);
                                }
                            }
                        }
                    }

                    input.IsSelected = true;
                    return input;
                }

                // When the add test fails but the input already links to a dragged output, the
                // drop is treated as removing that link, allowed only if nothing downstream is
                // running.
                bool removeInput = false;
                foreach (NodeIO output in ioNodes) {
                    if (input.ConnectedNodes.Contains(output)) {
                        removeInput = true;
                        Queue<Node> downstreamNodes = new Queue<Node>();
                        downstreamNodes.Enqueue(currentNode);

                        while (downstreamNodes.Count > 0) {
                            currentNode = downstreamNodes.Dequeue();

                            if (currentNode.Status == NodeStatus.Running) {
                                return null;
                            }

                            foreach (NodeIO io in currentNode.Outputs.Values) {
                                foreach (NodeIO connection in io.ConnectedNodes) {
                                    downstreamNodes.Enqueue(connection.Parent);
                                }
                            }
                        }
                    }
                }

                if (removeInput) {
                    input.IsSelected = true;
                    return input;
                }
            }

            return null;
        }

        /// <summary>
        /// Updates the nodes status based on runstatus and the IO ready status
        /// </summary>
        public void UpdateStatus() {
            // Leaves a running node alone; otherwise checks inputs, then outputs, in that order.
            if (Status != NodeStatus.Running) {
                foreach (NodeIO io in Inputs.Values) {
                    // Any input with fewer links than MinInputs blocks the node regardless of
                    // output state.
                    if (io.ConnectedNodes.Count < io.MinInputs) {
                        Status = NodeStatus.InputsNotReady;
                        return;
                    }
                }
                Status = NodeStatus.Idle;

                // Stays Idle unless every output reports IsReady.
                foreach (NodeIO io in Outputs.Values) {
                    if (!io.IsReady) {
                        return;
                    }
                }

                // A node without outputs is never made Ready here; Run handles that case.
                if (Outputs.Count > 0) {
                    Status = NodeStatus.Ready;
                }
            }
        }

        /// <summary>
        /// Default invalidation spreads to every downstream node.
        /// </summary>
        public void Invalidate() {
            this.Invalidate(true);
        }

        /// <summary>
        /// Resets the nodes outputs to unready, resets the run status to idle.
        /// </summary>
        public void Invalidate(bool recursive) {
            // Discards output data and run errors, then recomputes status; with recursive set it
            // does so for this node and every node reachable through its outputs, breadth-first.
            if (this.NodeType == NodeTypes.Value) {
                this.Redraw();
            }

            if (recursive) {
                Queue<Node> queue = new Queue<Node>();
                queue.Enqueue(this);

                while (queue.Count > 0) {
                    Node n = queue.Dequeue();
                    n.Invalidate(false);

                    foreach (NodeIO o in n.Outputs.Values) {
                        foreach (NodeIO c in o.ConnectedNodes) {
                            // Nodes reached by several paths are queued and reset more than once,
                            // which leaves the same end state.
                            queue.Enqueue(c.Parent);
                        }
                    }
                }
            } else {
                foreach (NodeIO output in Outputs.Values) {
                    // Clearing output data makes downstream IsInputsReady checks fail until this
                    // node runs again.
                    output.Reset();
                }
                RunError = false;
                HasRuntimeMessage = false;
                GarbageCollected = false;
                UpdateStatus();
            }

            // Raised after the reset so listeners see the new state.
            this.Invalidated?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Marks all outputs as ready, indicating data is available.
        /// </summary>
        public void SetAllOutputsReady() {
            // While an abort is pending, outputs stay unready and OutputsReady is not raised, so
            // downstream nodes do not pick up partial results.
            if (this.Aborting == false) {
                foreach (NodeIO output in this.Outputs.Values) {
                    output.SetReady();
                }
                if (this.OutputsReady != null) {
                    this.OutputsReady(this, EventArgs.Empty);
                }
                if (NodeType == NodeTypes.Value) {
                    Redraw();
                }
            }
        }

        /// <summary>
        /// Toggles the link between an output and an input, updating both sides so they stay
        /// symmetric, then invalidates the input's node and everything downstream of it.
        /// </summary>
        public void DoConnection(NodeIO outputNodeIo, NodeIO inputNodeIo) {
            if (outputNodeIo.ConnectedNodes.Contains(inputNodeIo)) {
                outputNodeIo.ConnectedNodes.Remove(inputNodeIo);
                inputNodeIo.ConnectedNodes.Remove(outputNodeIo);
            } else {
                outputNodeIo.ConnectedNodes.Add(inputNodeIo);
                inputNodeIo.ConnectedNodes.Add(outputNodeIo);
            }
            inputNodeIo.Parent.Invalidate();
        }

        /// <summary>
        /// Moves the node by an amount, does not move it to a position.
        /// </summary>
        /// <param name="x">the amount to move in the x direction</param>
        /// <param name="y">the amount to move in the y direction</param>
        public void Offset(int x, int y) {
            // Both arguments are subtracted from the position, e.g. Offset(10, -5) moves the node
            // 10 left and 5 down in screen coordinates.
            x = -x;
            y = -y;
            this.BoundingBox.Offset(x, y);
            this.BoundingBoxErrorIcon.Offset(x, y);
            this.BoundingBoxRuntimeIcon.Offset(x, y);
            this.InflatedBoundingBox.Offset(x, y);

            // Ports are moved by the same amount so they stay attached to the node's box.
            foreach (NodeIO item in Inputs.Values) {
                item.Offset(x, y);
            }

            foreach (NodeIO item in Outputs.Values) {
                item.Offset(x, y);
            }
        }

        /// <summary>
        /// Loads the named icon from the application resources, or uses a blank 5 by 5 bitmap when
        /// no name is set.
        /// </summary>
        public void SetupMicroIcon() {
            if (this.MicroIcon != null && this.MicroIcon.Trim().Length > 0) {
                this.BitmapMicroIcon = (Bitmap)Mice.Properties.Resources.ResourceManager.GetObject(this.MicroIcon);
            } else {
                this.BitmapMicroIcon = new Bitmap(5, 5);
            }
        }

        /// <summary>
        /// Moves the node to a location.
        /// </summary>
        /// <param name="x">x position in pixels</param>
        /// <param name="y">y position in pixels</param>
        public void SetLocation(int x, int y) {
            // Deltas are current minus target; since Offset subtracts them, the node ends at
            // exactly (x, y), e.g. from (100,40) to (70,50) gives Offset(30,-10).
            int deltaX = BoundingBox.Location.X - x;
            int deltaY = BoundingBox.Location.Y - y;
            this.Offset(deltaX, deltaY);
        }

        public void Offset(Point p) {
            Offset(p.X, p.Y);
        }

        public bool IsHit(Point p) {
            return BoundingBox.Contains(p);
        }

        public NodeIO IsInputHit(Point p) {
            // The inflated box is checked first, so only ports whose box lies inside it can be
            // hit.
            if (this.InflatedBoundingBox.Contains(p)) {
                foreach (NodeIO io in Inputs.Values) {
                    if (io.BoundingBox.Contains(p)) {
                        return io;
                    }
                }
            }
            return null;
        }

        public NodeIO IsOutputHit(Point p) {
            if (this.InflatedBoundingBox.Contains(p)) {
                foreach (NodeIO io in Outputs.Values) {
                    if (io.BoundingBox.Contains(p)) {
                        return io;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// The error icon only counts as hit while a run error is shown.
        /// </summary>
        public bool IsErrorIconHit(Point p) {
            if (this.RunError == false) {
                return false;
            }

            return this.BoundingBoxErrorIcon.Contains(p);
        }

        public bool IsRuntimeIconHit(Point p) {
            return this.BoundingBoxRuntimeIcon.Contains(p);
        }

        /// <summary>
        /// Only raises the flag; drawing happens when the canvas next reads it.
        /// </summary>
        public void Redraw() {
            Redrawing = true;
        }

        /// <summary>
        /// Checks if all connected nodes have been executed, if so it safely garbage collects this nodes outputs.
        /// </summary>
        public void GarbageCollect() {
            if (!this.DisableGarbageCollection) {
                foreach (NodeIO io in Outputs.Values) {
                    foreach (NodeIO connection in io.ConnectedNodes) {
                        // One downstream node that is not Ready stops the collection, and
                        // GarbageCollected stays false.
                        if (connection.Parent.Status != Node.NodeStatus.Ready) {
                            return;
                        }
                    }
                }

                foreach (NodeIO io in Outputs.Values) {
                    // Resetting also makes the outputs unready, so this node must run again before
                    // anything downstream can.
                    io.Reset();
                }
            }
            // Also set when DisableGarbageCollection skipped the reset.
            this.GarbageCollected = true;
        }
    }
}
