/*
 * Provides an interactive canvas for a node-based process: it paints the nodes, notes and
 * connection splines of CurrentProcess, and turns mouse, keyboard and drag-and-drop input into
 * selecting, moving, wiring, copying, grouping and deleting. Mouse handling is a small state
 * machine. OnMouseDown chooses a PanelStatus or starts panning, OnMouseMove applies pointer deltas
 * in zoom-independent canvas coordinates, and OnMouseUp commits the result. Each committed edit is
 * meant to end in SetChanged, which pushes an XML snapshot for undo, clears the redo history and
 * updates the title or the attached group. Evaluate runs the process and polls it while pumping
 * the message loop, so the canvas keeps repainting and stays responsive.
 */
using DevExpress.XtraBars.Docking;
using Mice.Nodes;
using Mice.Notes;
using Mice.Utility.UI;
using Mice.Utility.Painting;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Diagnostics;
using DevExpress.XtraTreeList.Nodes;
using Mice.Utility;

namespace Mice.Controls
{
    /// <summary>
    /// A single selected node is held in SelectedNode while several are held in SelectedNodes.
    /// Selection code across the class moves a lone entry from SelectedNodes into SelectedNode, so
    /// most handlers test SelectedNode first and fall back to the list.
    /// </summary>
    class MiceProcessControl : DevExpress.XtraEditors.XtraUserControl
    {
        private string name;
        /// <summary>
        /// Current left-button interaction. OnMouseDown sets it, OnMouseMove and Draw read it, and
        /// it returns to Idle in OnMouseUp or on any mouse move made without the left button held.
        /// </summary>
        private PanelStatus statusPanel;
        /// <summary>
        /// Pan while the right button is held. Panning offsets every node, every note and the grid
        /// rather than changing a view transform, so stored node coordinates change while panning.
        /// </summary>
        private ViewStatus statusView;
        private Utility.Painting.Grid grid;
        private Utility.Painting.PaintHelper paintHelper;
        /// <summary>
        /// Pointer position from the previous OnMouseMove, in canvas units. The difference to the
        /// new position is the drag delta, and OnMouseWheel resets it so that a zoom step is not
        /// read as a drag.
        /// </summary>
        private Point oldMousePosition;
        /// <summary>
        /// Anchor corner of the rubber-band rectangle. CheckNodeSelection records it on every left
        /// click, whether or not a rubber band follows.
        /// </summary>
        private Point multiSelectPoint;
        /// <summary>
        /// Rubber-band rectangle normalised to a positive width and height in canvas units; Draw
        /// paints it only while statusPanel is DoMultiSelect.
        /// </summary>
        private Rectangle multiSelectRect;
        /// <summary>
        /// Outputs whose connection is being dragged. It holds several entries when like-named
        /// outputs of other selected nodes of the same type are dragged together.
        /// </summary>
        private List<NodeIO> selectedIONodes;
        /// <summary>
        /// Input currently under the pointer during a connection drag, as returned by
        /// CheckConnection; null when the pointer is over nothing that accepts the connection.
        /// </summary>
        private NodeIO selectedConnectionIONode;
        /// <summary>
        /// Latest pointer position in canvas units, that is screen position divided by Zoom. Paste,
        /// add-at-pointer, repeater insertion and the rubber-band spline all use it as their target
        /// point.
        /// </summary>
        private Point mouseLocation;
        /// <summary>
        /// True while a tree-list drag hovers over the control, so Draw paints DragNodes on top of
        /// everything as a preview.
        /// </summary>
        private bool dragOver;
        /// <summary>
        /// XML snapshots of earlier states, with the most recent on top; RedoStack holds the states
        /// that were undone.
        /// </summary>
        private Stack<System.Xml.XmlDocument> UndoStack;
        private Stack<System.Xml.XmlDocument> RedoStack;
        /// <summary>
        /// Snapshot of the state currently shown. SetChanged moves it onto UndoStack and takes a
        /// fresh one, while Undo and Redo move it onto the opposite stack before loading the popped
        /// snapshot.
        /// </summary>
        private System.Xml.XmlDocument UndoLatest;
        /// <summary>
        /// Set when a drag or pan actually moved something. Left mouse-up uses it to decide whether
        /// to record an undo step, and right mouse-up uses it to tell a pan from a plain right
        /// click.
        /// </summary>
        private bool MovedItem;
        private System.ComponentModel.IContainer components;

        #region Public Properties
        /// <summary>
        /// Set by OnKeyDown while Shift is held and cleared on any key release. While it is true,
        /// clicks and the rubber band extend the selection instead of replacing it.
        /// </summary>
        public bool AddToSelection { get; set; }
        /// <summary>
        /// True while Ctrl is held. Pressing the left button on a selection then duplicates it, and
        /// the copies are what gets dragged.
        /// </summary>
        public bool QuickCopy { get; set; }
        /// <summary>
        /// True while Ctrl and Alt are both held. The duplicate made by a quick copy is then also
        /// wired to the same sources as the original.
        /// </summary>
        public bool QuickCopyAttached { get; set; }
        public Node SelectedNode { get; set; }
        public Note SelectedNote { get; set; }
        /// <summary>
        /// Multi-node selection. After a rubber band that catches exactly one node, OnMouseUp moves
        /// that node into SelectedNode and empties this list.
        /// </summary>
        public List<Node> SelectedNodes { get; set; }
        /// <summary>
        /// Private copies made by CopySelection. Pasting clones these copies again, so the
        /// clipboard survives repeated pastes and later edits to the originals.
        /// </summary>
        public List<Node> ClipboardNodes { get; set; }
        public MiceProcess CurrentProcess { get; set; }
        public DockPanel ParentDockPanel { get; set; }
        /// <summary>
        /// When true, SelectionChanged, BeforeEvaluation, Evaluating, the AfterChange from
        /// PasteNodes and the final evaluation status message are skipped; the other events are
        /// raised regardless.
        /// </summary>
        public bool LockEvents { get; set; }
        /// <summary>
        /// Scale factor changed in steps of 0.1 by SetScale and the mouse wheel. Screen coordinates
        /// are divided by it to get canvas coordinates.
        /// </summary>
        public float Zoom { get; private set; }
        /// <summary>
        /// True whenever Zoom is not exactly 1, which makes Draw apply a scale transform.
        /// </summary>
        public bool UseScale { get; set; }

        private string fullFileName = "";
        private Pen viewportBorderPen = new Pen(Color.FromArgb(50, 50, 50));

        /// <summary>
        /// The setter trims the path and refreshes the dock panel title; assigning null throws
        /// because Trim is called on the value.
        /// </summary>
        public string FullFileName
        {
            get { return fullFileName; }
            set { fullFileName = value.Trim(); SetTitleText();
            }
        }

        /// <summary>
        /// Only the name part of the stored path, for example "folder\proc.xml" gives "proc.xml".
        /// </summary>
        public string FileName
        {
            get { return Path.GetFileName(fullFileName); }
        }

        /// <summary>
        /// Drives the " *" suffix in the title. SetChanged, Undo and Redo set it for processes that
        /// are not attached to a group, and SetUnchanged clears it.
        /// </summary>
        public bool Changed { get; set; }
        /// <summary>
        /// When set, this control edits the inner process of AttachedGroup. Edits then invalidate
        /// the group instead of marking the title, Undo and Redo hand the restored process back to
        /// the group, and Evaluate refuses to run.
        /// </summary>
        public bool AttachedToGroup { get; set; }
        public NodeGroup AttachedGroup { get; set; }

        /// <summary>
        /// When set, Evaluate shows a message and returns without running.
        /// </summary>
        public bool AttachedToNode { get; set; }
        public Node AttachedNode { get; set; }

        /// <summary>
        /// File name when a path is set, otherwise the process name; SetTitleText picks the same
        /// way.
        /// </summary>
        public string Title
        {
            get { return (FullFileName != null && FullFileName.Length > 0) ? FileName : CurrentProcess.Name; }
        }

        /// <summary>
        /// Declared on this class, so the g.Clear calls in the paint methods read this value;
        /// Initialize sets the dark canvas colour.
        /// </summary>
        public Color BackColor { get; set; }

        /// <summary>
        /// Preview nodes prepared by whoever starts a tree-list drag. OnDragOver positions them,
        /// Draw shows them, and OnDragDrop adds clones of them to the process.
        /// </summary>
        public List<Node> DragNodes { get; set; }

        /// <summary>
        /// Last message set through SetStatusbar. Together with StatusType it is what a
        /// StatusChanged handler reads to show the status.
        /// </summary>
        public string StatusText { get; set; }

        public StatusMessageType StatusType { get; set; }
        #endregion

        #region Events

        /// <summary>
        /// A new node is added to the selection
        /// </summary>
        public event EventHandler<SelectionEventArgs> SelectionChanged;

        /// <summary>
        /// Called before the evaluation starts.
        /// </summary>
        public event EventHandler<EvaluationEventArgs> BeforeEvaluation;

        /// <summary>
        /// Called while evaluation is ongoing.
        /// </summary>
        public event EventHandler<EvaluationEventArgs> Evaluating;

        /// <summary>
        /// Called when the evaluation has finished.
        /// </summary>
        public event EventHandler<EvaluationEventArgs> AfterEvaluation;

        /// <summary>
        /// Raised by CopySelection and PasteNodes before they change the clipboard or the process.
        /// </summary>
        public event EventHandler<ChangeEventArgs> BeforeChange;
        public event EventHandler<ChangeEventArgs> ProcessChanged;
        public event EventHandler<ChangeEventArgs> AfterChange;
        public event EventHandler<ChangeEventArgs> BeforeRedo;
        public event EventHandler<ChangeEventArgs> BeforeUndo;
        public event EventHandler<ChangeEventArgs> StatusChanged;
        public event EventHandler<ChangeEventArgs> BeforeDelete;
        /// <summary>
        /// Carries the new ClipboardNodes list after each copy.
        /// </summary>
        public event EventHandler<CopyEventArgs> OnCopy;
        /// <summary>
        /// Raised on Ctrl+S; the control itself saves nothing there and leaves that to the handler.
        /// </summary>
        public event EventHandler<ChangeEventArgs> RequestSave;
        /// <summary>
        /// Raised on right-button release only when the right drag did not pan anything.
        /// </summary>
        public event EventHandler<ChangeEventArgs> RequestRightClickMenu;
        /// <summary>
        /// Raised on a double click when no spline is highlighted and a single node is selected.
        /// </summary>
        public event EventHandler<EditEventArgs> RequestEdit;
        /// <summary>
        /// Re-raised from CurrentProcess through ProcessNodeEvent, which Evaluate subscribes before
        /// each run.
        /// </summary>
        public event Node.NodeEventHandler NodeEvent;
        /// <summary>
        /// Left-button modes chosen in OnMouseDown; each one maps to a branch in OnMouseMove and
        /// OnMouseUp.
        /// </summary>
        public enum PanelStatus { Idle, MoveNode, MoveNodes, MoveNote, ScaleNote, DoConnection, DoMultiSelect }
        public enum ViewStatus { Idle, Pan }
        public enum StatusMessageType { Idle, Running, Error, Warning, Message }
        /// <summary>
        /// Node types that Add and PasteNodes reject. It starts with MachineLearning, and both
        /// filter methods replace the whole list.
        /// </summary>
        private List<Node.NodeTypes> NodeTypeFilterList = new List<Node.NodeTypes>();
        /// <summary>
        /// Forwards the node event with the original sender, so handlers see the node that raised
        /// it rather than this control.
        /// </summary>
        private void ProcessNodeEvent(Node sender, NodeEventArgs e)
        {
            NodeEvent?.Invoke(sender, e);
        }
        #endregion

        #region Custructor/Initialization
        /// <summary>
        /// InitializeComponent runs first and sets Size, which fires OnSizeChanged before
        /// Initialize has created grid and paintHelper.
        /// </summary>
        public MiceProcessControl()
        {
            InitializeComponent();
            Initialize();
        }

        /// <summary>
        /// Sets the zoom level of the panel.
        /// </summary>
        /// <param name="scale">The scale in percent in steps of 10% (0.1, 0.2 etc).</param>
        public void SetScale(float scale)
        {
            // Rounding absorbs float drift from the wheel steps, for example 0.8999999 becomes
            // 0.9, so the comparison with 1 below is exact.
            Zoom = (float)Math.Round(scale, 1);
            if (Zoom != 1f)
            {
                UseScale = true;
            }
            else
            {
                UseScale = false;
            }
            // The grid is sized in canvas units so that it still fills the control once the scale
            // transform is applied; a 339 by 241 control at Zoom 0.5 gives a 678 by 482 grid.
            grid.Resize((int)((float)Width / Zoom), (int)((float)Height / Zoom), (int)((float)Bottom / Zoom), (int)((float)Right / Zoom));

            // This tests the raw argument rather than the rounded Zoom. At 0.5 no minor lines are
            // drawn, at 0.6 they are.
            if (scale > 0.5)
            {
                grid.DrawMinor = true;
            }
            else
            {
                grid.DrawMinor = false;
            }

            Refresh();
        }

        private void Initialize()
        {
            // Double-buffered user painting, because nearly every mouse move calls Refresh and
            // redraws the whole canvas.
            SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.DoubleBuffer, true);
            UpdateStyles();

            selectedIONodes = new List<NodeIO>();
            grid = new Utility.Painting.Grid(35);
            
            paintHelper = new Utility.Painting.PaintHelper();
            // paintHelper must be initialised before the first paint, since Draw and the hover
            // logic in OnMouseMove use it.
            paintHelper.Initialize();

            statusPanel = PanelStatus.Idle;
            statusView = ViewStatus.Idle;
            oldMousePosition = new Point(0, 0);
            SelectedNodes = new List<Node>();
            ClipboardNodes = new List<Node>();
            DragNodes = new List<Node>();
            CurrentProcess = new MiceProcess();
            AddToSelection = false;
            // Focus loss drops the quick-copy flags, because a key released while another control
            // has focus never reaches OnKeyUp here.
            LostFocus += new EventHandler(PanelLostFocus);
            LockEvents = false;
            SetStatusIdle("Ready");
            Zoom = 1;
            UseScale = false;
            BackColor = Color.FromArgb(38, 38, 38);
            AllowDrop = true;
            UndoStack = new Stack<System.Xml.XmlDocument>();
            RedoStack = new Stack<System.Xml.XmlDocument>();
            // Baseline snapshot of the empty process, so the first SetChanged has a state to push
            // onto UndoStack.
            UndoLatest = CurrentProcess.GenerateXMLFast();
            // MachineLearning nodes are rejected by default until FilterNodes or
            // FilterAllNodesExcept replaces the list.
            NodeTypeFilterList.Add(Node.NodeTypes.MachineLearning);
        }

        /// <summary>
        /// Only the quick-copy flags are reset here; AddToSelection is left as it is.
        /// </summary>
        private void PanelLostFocus(object sender, EventArgs e)
        {
            QuickCopy = false;
            QuickCopyAttached = false;
        }
        /// <summary>
        /// The preview reacts only when DragNodes was prepared and the payload is a TreeListNode;
        /// any other drag goes to the base handler.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            if ((DragNodes.Count > 0) && drgevent.Data.GetDataPresent(typeof(TreeListNode)))
            {
                dragOver = true;
                // Drag coordinates are screen coordinates, so they are converted to client space
                // here and then divided by Zoom to get canvas space.
                Point p = PointToClient(new Point(drgevent.X, drgevent.Y));
                // Centers the first preview node on the pointer. With the pointer at client
                // (300,200), Zoom 1 and a 120 by 40 box, the node's location becomes (240,180).
                DragNodes[0].SetLocation((int)(p.X / Zoom) - DragNodes[0].BoundingBox.Width / 2, (int)(p.Y / Zoom) - DragNodes[0].BoundingBox.Height / 2);
                if (DragNodes.Count > 1)
                {
                    for (int i = 1; i < DragNodes.Count; i++)
                    {
                        // Each further node is right-aligned with the first and placed 4 pixels
                        // below the previous one. A 100-wide node under a first box ending at X
                        // 360 and Y 220 goes to (260,224).
                        DragNodes[i].SetLocation(DragNodes[0].BoundingBox.Right - DragNodes[i].BoundingBox.Width, DragNodes[i - 1].BoundingBox.Bottom + 4);
                    }
                }

                // Move is reported so that the drop is accepted; OnDragDrop adds clones, so the
                // tree's own nodes stay untouched.
                drgevent.Effect = DragDropEffects.Move;
                Refresh();
            }
            else
            {
                base.OnDragOver(drgevent);
            }
        }
        #endregion
        #region Undo / Redo
        /// <summary>
        /// Performs an undo if available.
        /// </summary>
        public void Undo()
        {
            // Undo is skipped while the process is evaluating. With a non-empty stack that skip is
            // silent, and the warning further down only appears when the stack is empty.
            if ((UndoStack.Count > 0) && (CurrentProcess.Evaluating == false))
            {
                BeforeUndo?.Invoke(this, new ChangeEventArgs());

                // Trace: after edits A to B to C, UndoStack holds [A,B] and UndoLatest is C. Undo
                // pops B, pushes C onto RedoStack and makes B the current snapshot.
                System.Xml.XmlDocument xmlDoc = UndoStack.Pop();

                if (UndoLatest != null)
                {
                    RedoStack.Push(UndoLatest);
                }

                UndoLatest = xmlDoc;

                // A fresh process is built from the XML instead of reusing objects, so nothing
                // from the discarded state stays attached to the canvas.
                MiceProcess process = new MiceProcess();
                process.LoadFast(xmlDoc);

                // The selection refers to nodes of the process being replaced, so it is dropped
                // and listeners are told. Only the first kind found, node or note, is cleared.
                if (SelectedNode != null)
                {
                    SelectedNode.IsSelected = false;
                    SelectedNode = null;

                    if (!LockEvents && SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionEventArgs());
                    }
                }
                else if (SelectedNote != null)
                {
                    SelectedNote.IsSelected = false;
                    SelectedNote = null;

                    if (!LockEvents && SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionEventArgs());
                    }
                }

                // The old process is simply dropped here, whereas Redo first empties its lists.
                CurrentProcess = process;

                // The count shown is how many further undo steps remain.
                SetStatusMessage("Undo (" + UndoStack.Count + ")");

                // In a group view the restored process is written back to the group, and its name
                // is taken from the dock panel caption so the title stays the same.
                if (AttachedToGroup)
                {
                    AttachedGroup.GroupProcess = CurrentProcess;
                    CurrentProcess.Name = ParentDockPanel.Text;
                }
                else if (!Changed && !AttachedToGroup)
                {
                    Changed = true;
                    SetTitleText();
                }

            }
            else if (UndoStack.Count == 0)
            {
                // Reached only when the stack is empty; a blocked undo during evaluation with a
                // non-empty stack produces no message.
                SetStatusWarning("Nothing to undo.");
            }
        }
        /// <summary>
        /// Performs a redo if available.
        /// </summary>
        public void Redo()
        {
            // Redo mirrors Undo and is likewise skipped silently while the process evaluates.
            if ((RedoStack.Count > 0) && (CurrentProcess.Evaluating == false))
            {
                BeforeRedo?.Invoke(this, new ChangeEventArgs());

                // Trace: with UndoStack [A], RedoStack [C] and current B, Redo pops C, pushes B
                // onto UndoStack and makes C current.
                System.Xml.XmlDocument xmlDoc = RedoStack.Pop();

                if (UndoLatest != null)
                {
                    UndoStack.Push(UndoLatest);
                }

                UndoLatest = xmlDoc;

                MiceProcess process = new MiceProcess();
                process.LoadFast(xmlDoc);

                if (SelectedNode != null)
                {
                    SelectedNode.IsSelected = false;
                    SelectedNode = null;

                    if (!LockEvents && SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionEventArgs());
                    }
                }
                else if (SelectedNote != null)
                {
                    SelectedNote.IsSelected = false;
                    SelectedNote = null;

                    if (!LockEvents && SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionEventArgs());
                    }
                }
                // The outgoing process's node and note lists are emptied before the swap; the new
                // process was already built from XML.
                CurrentProcess.Nodes.Clear();
                CurrentProcess.Notes.Clear();
                CurrentProcess = process;

                // The count shown is how many redo steps remain after this one.
                SetStatusMessage("Redo (" + RedoStack.Count + ")");

                // Same hand-back to an attached group as in Undo.
                if (AttachedToGroup)
                {
                    AttachedGroup.GroupProcess = CurrentProcess;
                    CurrentProcess.Name = ParentDockPanel.Text;
                }
                else if (!Changed && !AttachedToGroup)
                {
                    Changed = true;
                    SetTitleText();
                }
            }
            else if (RedoStack.Count == 0)
            {
                // As in Undo, this warning only appears when the redo stack is empty.
                SetStatusWarning("Nothing to redo.");
            }
        }
        #endregion
        #region Node List Filter
        /// <summary>
        /// Use this function clear all the node types from the non-acceptable list.
        /// </summary>
        /// <param name="nodeType">Node type to not filter, all other is filtered.</param>
        public void FilterAllNodesExcept(Node.NodeTypes nodeType)
        {
            // Wraps the single type in a list and uses the list overload.
            FilterAllNodesExcept(new List<Node.NodeTypes> { nodeType });
        }
        /// <summary>
        /// Use this function clear all the provided node types from the non-acceptable list.
        /// </summary>
        /// <param name="nodeType">Node type to filter, all other are accepted.</param>
        public void FilterNodes(Node.NodeTypes nodeType)
        {
            // Wraps the single type in a list. Like the list overload, it replaces the whole
            // filter, so the default MachineLearning entry is dropped unless it is the type
            // passed.
            FilterNodes(new List<Node.NodeTypes> { nodeType });
        }
        /// <summary>
        /// Use this function clear all the node types from the non-acceptable list.
        /// </summary>
        /// <param name="nodeTypes">Node types to not filter, all other is filtered.</param>
        public void FilterAllNodesExcept(List<Node.NodeTypes> nodeTypes)
        {
            // Rebuilds the list as every enum value not passed in. Excepting only Export, for
            // example, leaves every other node type rejected by Add and PasteNodes.
            NodeTypeFilterList.Clear();
            List<Node.NodeTypes> allTypes = Enum.GetValues(typeof(Node.NodeTypes)).Cast<Node.NodeTypes>().ToList();
            foreach (Node.NodeTypes type in allTypes)
            {
                if (!nodeTypes.Contains(type)) NodeTypeFilterList.Add(type);
            }
        }
        /// <summary>
        /// Use this function to filter out the provided node types in the non-acceptable list.
        /// </summary>
        /// <param name="nodeTypes">Node types to filter, all other is accepted.</param>
        public void FilterNodes(List<Node.NodeTypes> nodeTypes)
        {
            // Replaces the list rather than adding to it, so types filtered earlier become
            // accepted again.
            NodeTypeFilterList.Clear();
            NodeTypeFilterList.AddRange(nodeTypes);
        }
        #endregion
        #region Helper Functions
        /// <summary>
        /// Call this after making a change in the process.
        /// </summary>
        public void SetChanged()
        {
            // Changed is only raised for stand-alone processes; group views track their edits
            // through the group instead.
            if (!Changed && !AttachedToGroup)
            {
                Changed = true;
            }

            // A stand-alone view refreshes its title, while a group view invalidates the group
            // node so the containing canvas repaints it.
            if (!AttachedToGroup)
            {
                SetTitleText();
            }
            else
            {
                AttachedGroup.Invalidate();
            }

            // Undo bookkeeping runs in this order so the previous state is saved before the new
            // one is captured. From A with an edit to B: UndoStack gets A and UndoLatest becomes
            // B's XML.
            UndoStack.Push(UndoLatest);
            UndoLatest = CurrentProcess.GenerateXMLFast();
            // Any new edit discards the redo history, so Redo can only replay states reached by
            // Undo from the current branch.
            RedoStack.Clear();

            // ProcessChanged fires after the snapshot is taken, so handlers see the undo state
            // already updated.
            ProcessChanged?.Invoke(this, new ChangeEventArgs());
        }
        /// <summary>
        /// Sets the text in the Windows Form title.
        /// </summary>
        public void SetTitleText()
        {
            // Set the title text
            string text = Changed ? " *" : "";

            // Without a dock panel there is nothing to label, so the title step does nothing.
            if (ParentDockPanel != null)
            {
                if ((FullFileName != null) && (FullFileName.Length > 0))
                {
                    // For example "proc.xml *" while there are unsaved changes.
                    ParentDockPanel.Text = FileName + text;
                }
                else
                {
                    ParentDockPanel.Text = CurrentProcess.Name + text;
                }
            }
        }
        /// <summary>
        /// Call this when changes has been saved to a file.
        /// </summary>
        public void SetUnchanged()
        {
            // The title is only touched when the flag actually changes.
            if (Changed)
            {
                Changed = false;
                SetTitleText();
            }
        }

        protected override void OnDragLeave(EventArgs e)
        {
            // Hides the preview; the DragNodes list itself stays as it is for a later drag.
            dragOver = false;
            Refresh();
        }

        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            if ((DragNodes.Count > 0) && drgevent.Data.GetDataPresent(typeof(TreeListNode)))
            {
                foreach (Node node in DragNodes)
                {
                    // Clones are added so the preview nodes stay reusable for the next drag.
                    Node cloned = node.Clone();
                    CurrentProcess.Nodes.Add(cloned);

                    // If we cloned a ROI node copy the ROI to the new node.
                    if (node.GetType() == typeof(NodeMaskROIDefinition))
                    {
                        NodeMaskROIDefinition origNode = (NodeMaskROIDefinition) node;
                        NodeMaskROIDefinition cloneNode = (NodeMaskROIDefinition) cloned;

                        // The wait cursor is shown only around the ROI rebuild.
                        Cursor.Current = Cursors.WaitCursor;
                        cloneNode.VItem = origNode.VItem;
                        cloneNode.BuildROI();
                        Cursor.Current = Cursors.Default;
                    }
                }
                dragOver = false;
                // One undo step covers the whole drop, however many nodes were dragged.
                SetChanged();
                Refresh();
            }
            else
            {
                base.OnDragDrop(drgevent);
            }
        }

        private void SetStatusbar(string text, StatusMessageType messageType)
        {
            // Only a real change raises StatusChanged and repaints. The evaluation loop calls this
            // about every 16 ms, but a repaint happens only when the shown text changes.
            if (text != StatusText || StatusType != messageType)
            {
                StatusType = messageType;
                StatusText = text;
                StatusChanged?.Invoke(this, new ChangeEventArgs());
                Refresh();
            }
        }
        public void SetStatusError(string text)
        {
            SetStatusbar(text, StatusMessageType.Error);
        }
        public void SetStatusIdle(string text)
        {
            string idleText = "Ready (Press SPACE to run the process)";
            SetStatusbar(text, StatusMessageType.Idle);
        }
        public void SetStatusMessage(string text)
        {
            SetStatusbar(text, StatusMessageType.Message);
        }
        public void SetStatusRunning(string text)
        {
            SetStatusbar(text, StatusMessageType.Running);
        }
        public void SetStatusWarning(string text)
        {
            SetStatusbar(text, StatusMessageType.Warning);
        }
        /// <summary>
        /// Adds a Node to the current process in the control.
        /// </summary>
        /// <param name="node">The node to add.</param>
        public void Add(Node node, bool atPointer = false)
        {
            // Duplicates and filtered types return silently, before any change and without an undo
            // step.
            if (CurrentProcess.Nodes.Contains(node)) return;
            if (NodeTypeFilterList.Contains(node.NodeType)) return;

            CurrentProcess.Nodes.Add(node);
            // A default add moves the node 15 right and 15 down, because Offset moves by the
            // negative of its argument. An add at the pointer moves it by the pointer's canvas
            // coordinates instead.
            if (!atPointer)
            {
                node.Offset(-15, -15);
            } else
            {
                node.Offset(-mouseLocation.X, -mouseLocation.Y);
            }
            node.Invalidate(false);
            Refresh();

            bool needOffset = true;

            // Nudges the new node until it overlaps nothing. Each hit places it left-aligned with
            // the node it hit and 4 pixels below that node's bottom. A node at (50,60) that hits
            // one spanning Left 40 and Bottom 100 moves to (40,104), and the scan repeats until it
            // finds no overlap.
            while (needOffset)
            {
                needOffset = false;
                foreach (Node n in CurrentProcess.Nodes)
                {
                    if (n.BoundingBox.IntersectsWith(node.BoundingBox) && n != node)
                    {
                        node.Offset(node.BoundingBox.Left - n.BoundingBox.Left, node.BoundingBox.Top - n.BoundingBox.Bottom - 4);
                        needOffset = true;
                    }
                }
            }

            // One undo step per added node, recorded after the final position is known.
            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Adds a Note to the current process in the control.
        /// </summary>
        /// <param name="note"></param>
        public void Add(Note note)
        {
            // Notes are not checked against the type filter, only for duplicates.
            if (CurrentProcess.Notes.Contains(note)) return;

            CurrentProcess.Notes.Add(note);
            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Top boundary of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignTop(List<Node> nodes)
        {
            // Offset moves by the negative of its argument, so each node moves by the reference
            // minus its own top. With a reference of 100 and a node at Y 140, Offset(0,40) moves
            // it up 40 to Y 100.
            if (nodes.Count > 1)
            {
                int referencePoint = nodes.First().BoundingBox.Top;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(0, -(referencePoint - nodes[i].BoundingBox.Y));
                }
            }

            // SetChanged runs even when fewer than two nodes were passed, so an undo step is
            // recorded without any movement.
            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Left boundary of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignLeft(List<Node> nodes)
        {
            if (nodes.Count > 1)
            {
                // Same pattern on X. With a reference Left of 80 and a node at X 130, the node
                // moves left 50.
                int referencePoint = nodes.First().BoundingBox.Left;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(-(referencePoint - nodes[i].BoundingBox.X), 0);
                }
            }

            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Right boundary of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignRight(List<Node> nodes)
        {
            if (nodes.Count > 1)
            {
                // Right edges are matched. With a reference Right of 300 and a node whose Right is
                // 260, the node moves 40 right.
                int referencePoint = nodes.First().BoundingBox.Right;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(-(referencePoint - nodes[i].BoundingBox.Right), 0);
                }
            }

            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Bottom boundary of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignBottom(List<Node> nodes)
        {
            if (nodes.Count > 1)
            {
                // Bottom edges are matched the same way as right edges.
                int referencePoint = nodes.First().BoundingBox.Bottom;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(0, -(referencePoint - nodes[i].BoundingBox.Bottom));
                }
            }

            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Vertical centers of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignVCenter(List<Node> nodes)
        {
            if (nodes.Count > 1)
            {
                // Horizontal centres are matched. With a first node spanning X 100 to 200 (centre
                // 150) and another spanning 300 to 360 (centre 330), the argument is 360-150-30 =
                // 180, so that node moves left 180 and its centre lands on 150.
                int referencePoint = nodes.First().BoundingBox.Left + (nodes.First().BoundingBox.Right - nodes.First().BoundingBox.Left) / 2;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(-(referencePoint - nodes[i].BoundingBox.Right) - (nodes[i].BoundingBox.Right - nodes[i].BoundingBox.Left) / 2, 0);
                }
            }

            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Aligns a list of nodes at the Horizontal centers of the first node.
        /// </summary>
        /// <param name="nodes"></param>
        public void AlignHCenter(List<Node> nodes)
        {
            if (nodes.Count > 1)
            {
                // Vertical centres are matched with the same arithmetic on Top and Bottom.
                int referencePoint = nodes.First().BoundingBox.Top + (nodes.First().BoundingBox.Bottom - nodes.First().BoundingBox.Top) / 2;

                for (int i = 1; i < nodes.Count; i++)
                {
                    nodes[i].Offset(0, -(referencePoint - nodes[i].BoundingBox.Bottom) - (nodes[i].BoundingBox.Bottom - nodes[i].BoundingBox.Top) / 2);
                }
            }

            SetChanged();
            Refresh();
        }
        /// <summary>
        /// Adds a repeater for all outputs to the selected nodes.
        /// </summary>
        /// <param name="nodes">The nodes which outputs to repeat.</param>
        /// <param name="onlyConnected">True if only connected outputs should be repeated, false if all outputs should be repeated.</param>
        public void AddRepeatersFor(List<Node> nodes, bool onlyConnected)
        {
            // All node-adding helpers in this block refuse to run during evaluation and show a
            // dialog instead.
            if (!CurrentProcess.Evaluating)
            {
                foreach (Node node in nodes)
                {
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        // With onlyConnected false, every output gets a repeater, including
                        // outputs that feed nothing.
                        if (!onlyConnected)
                        {
                            AddRepeaterForIO(io);
                        }
                        else
                        {
                            if (io.HasConnectedNodes())
                            {
                                AddRepeaterForIO(io);
                            }
                        }
                    }
                }

                Refresh();
            }
            else
            {
                Dialog.Message("Error", "Please wait until evaluation has finished.");
            }
        }
        /// <summary>
        /// Adds a repeater for all outputs to the a node.
        /// </summary>
        /// <param name="node">The node which outputs to repeat.</param>
        /// <param name="onlyConnected">True if only connected outputs should be repeated, false if all outputs should be repeated.</param>
        public void AddRepeatersFor(Node node, bool onlyConnected)
        {
            // Single-node version of the same logic. Each repeater records its own undo step
            // inside AddRepeaterForIO.
            if (!CurrentProcess.Evaluating)
            {
                foreach (NodeIO io in node.Outputs.Values)
                {
                    if (!onlyConnected)
                    {
                        AddRepeaterForIO(io);
                    }
                    else
                    {
                        if (io.HasConnectedNodes())
                        {
                            AddRepeaterForIO(io);
                        }
                    }
                }

                Refresh();
            }
            else
            {
                Dialog.Message("Error", "Please wait until evaluation has finished.");
            }
        }
        /// <summary>
        /// Adds a display node for all outputs to the a nodes.
        /// </summary>
        /// <param name="nodes">The nodes which outputs should be displayed.</param>
        /// <param name="onlyConnected">True if only connected outputs should be displayed, false if all outputs should be displayed.</param>
        public void AddValueDisplaysFor(List<Node> nodes, bool onlyConnected)
        {
            // Display nodes are only made for double, string and bool outputs; others are skipped
            // inside AddValueDisplayForIO.
            if (!CurrentProcess.Evaluating)
            {
                foreach (Node node in nodes)
                {
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        if (!onlyConnected)
                        {
                            AddValueDisplayForIO(io);
                        }
                        else
                        {
                            if (io.HasConnectedNodes())
                            {
                                AddValueDisplayForIO(io);
                            }
                        }
                    }
                }

                Refresh();
            }
            else
            {
                Dialog.Message("Error", "Please wait until evaluation has finished.");
            }
        }

        public void AddTagExportFor(List<Node> nodes, bool connectImage)
        {
            // Every output is passed on and there is no onlyConnected choice; the helper skips
            // outputs that are not double, string or bool.
            if (!CurrentProcess.Evaluating)
            {
                foreach (Node node in nodes)
                {
                    foreach (NodeIO io in node.Outputs.Values)
                    {
                        AddTagExportForIO(io, connectImage);
                    }
                }

                Refresh();
            }
            else
            {
                Dialog.Message("Error", "Please wait until evaluation has finished.");
            }
        }
        /// <summary>
        /// Adds a display node for all outputs of a node.
        /// </summary>
        /// <param name="node">The node which outputs should be displayed.</param>
        /// <param name="onlyConnected">True if only connected outputs should be displayed, false if all outputs should be displayed.</param>
        public void AddValueDisplaysFor(Node node, bool onlyConnected)
        {
            // Single-node version; as with the list overload, each created display node records
            // its own undo step.
            if (!CurrentProcess.Evaluating)
            {
                foreach (NodeIO io in node.Outputs.Values)
                {
                    if (!onlyConnected)
                    {
                        AddValueDisplayForIO(io);
                    }
                    else
                    {
                        if (io.HasConnectedNodes())
                        {
                            AddValueDisplayForIO(io);
                        }
                    }
                }

                Refresh();
            }
            else
            {
                Dialog.Message("Error", "Please wait until evaluation has finished.");
            }
        }
        /// <summary>
        /// Add a display node for the nodeIO output
        /// </summary>
        /// <param name="io"></param>
        private void AddValueDisplayForIO(NodeIO io)
        {
            // Only scalar outputs get a display; other value types return without changes.
            if (io.ValueType == typeof(double) || io.ValueType == typeof(string) || io.ValueType == typeof(bool))
            {
                // The current targets are copied first so the loops below do not enumerate
                // ConnectedNodes while DoConnection works on the links.
                List<NodeIO> cll = new List<NodeIO>();
                foreach (NodeIO connIO in io.ConnectedNodes)
                {
                    cll.Add(connIO);
                }

                // DoConnection is issued for each existing link before the display node is spliced
                // in; the old targets are reconnected from the display node's output afterwards.
                foreach (NodeIO connIO in cll)
                {
                    io.Parent.DoConnection(io, connIO);
                }

                Node dispNode = null;
                // The guard above ensures that exactly one branch matches, so dispNode is never
                // null past this point.
                if (io.ValueType == typeof(double)) dispNode = new NodeDoubleDisplay();
                else if (io.ValueType == typeof(string)) dispNode = new NodeStringDisplay();
                else if (io.ValueType == typeof(bool)) dispNode = new NodeBoolDisplay();

                // Moves the display node so that its first input's centre sits on the output's
                // centre, then 30 pixels further right and 2 up.
                dispNode.Offset(-(io.Center.X - dispNode.Inputs.First().Value.Center.X), -(io.Center.Y - dispNode.Inputs.First().Value.Center.Y));
                dispNode.Offset(-30, 2);

                // Source feeds the display first, then the display's first output feeds every
                // former target, so downstream nodes still receive the value.
                io.Parent.DoConnection(io, dispNode.Inputs.First().Value);

                foreach (NodeIO connIO in cll)
                {
                    dispNode.DoConnection(dispNode.Outputs.First().Value, connIO);
                }

                // SetChanged is called per display node, so adding displays for several outputs
                // records several undo steps.
                CurrentProcess.Nodes.Add(dispNode);
                dispNode.Invalidate(false);
                SetChanged();
            }
        }
        private void AddTagExportForIO(NodeIO io, bool connectImage)
        {
            // Only double, string and bool outputs become tag exports; each type maps to one tag
            // type below.
            if (io.ValueType == typeof(double) || io.ValueType == typeof(string) || io.ValueType == typeof(bool))
            {
                NodeExportTagDB exportNode = new NodeExportTagDB();
                // The tag takes the output's name, so renaming an output changes the exported tag
                // name.
                exportNode.TagName = io.Name;
                if (io.ValueType == typeof(double))
                {
                    exportNode.TagType = NodeExportTagDB.MiceValueType.Number;
                }
                if (io.ValueType == typeof(string))
                {
                    exportNode.TagType = NodeExportTagDB.MiceValueType.Text;
                }
                if (io.ValueType == typeof(bool))
                {
                    exportNode.TagType = NodeExportTagDB.MiceValueType.Bit;
                }

                // With connectImage set, the first connected image input of the source node is
                // looked up so its source can also feed the export's Reference input.
                if (connectImage)
                {
                    foreach (NodeIO connIO in io.Parent.Inputs.Values)
                    {
                        // IsSubclassOf excludes Image4D itself and accepts only derived image
                        // types; the chain below sets IType for the four known ones.
                        if (connIO.ValueType.IsSubclassOf(typeof(Types.Image4D)) && connIO.HasConnectedNodes())
                        {
                            if (connIO.ValueType == typeof(Types.Image4DFloat))
                            {
                                exportNode.IType = Types.Image4D.ImageType.Image;

                            }
                            else if (connIO.ValueType == typeof(Types.Image4DBool))
                            {
                                exportNode.IType = Types.Image4D.ImageType.Mask;
                            }
                            else if (connIO.ValueType == typeof(Types.Image4DComplex))
                            {
                                exportNode.IType = Types.Image4D.ImageType.Complex;
                            }
                            else if (connIO.ValueType == typeof(Types.Image4DVector3))
                            {
                                exportNode.IType = Types.Image4D.ImageType.Vector;
                            }
                            // Only the first source of that image input is linked.
                            connIO.ConnectedNodes.First().ConnectTo(exportNode.Inputs["Reference"]);
                            // The first connected image input wins; the others are not examined.
                            break;
                        }
                    }
                }

                // Moves the export node by the output's centre and then 60 right and 44 up, so it
                // sits below and to the right of the source.
                exportNode.Offset(-io.Center.X, -io.Center.Y);
                exportNode.Offset(-60, 44);

                // Unlike displays, the export is added beside the existing links without rerouting
                // them.
                io.Parent.DoConnection(io, exportNode.Inputs["Value"]);

                CurrentProcess.Nodes.Add(exportNode);
                exportNode.Invalidate(false);
                SetChanged();
            }
        }

        /// <summary>
        /// Add a repeater for the nodeIO
        /// </summary>
        /// <param name="io"></param>
        private void AddRepeaterForIO(NodeIO io)
        {
            // Targets are copied before DoConnection is issued on the links, as in
            // AddValueDisplayForIO.
            List<NodeIO> cll = new List<NodeIO>();
            foreach (NodeIO connIO in io.ConnectedNodes)
            {
                cll.Add(connIO);
            }

            foreach (NodeIO connIO in cll)
            {
                io.Parent.DoConnection(io, connIO);
            }

            // The repeater is built for the output's value type, so it works for any type, not
            // only scalars.
            NodeIORepeater nr = new NodeIORepeater(io.ValueType);
            // Aligns the repeater's "In" centre with the output's centre, then shifts it 30 right
            // and 6 up.
            nr.Offset(-(io.Center.X - nr.Inputs["In"].Center.X), -(io.Center.Y - nr.Inputs["In"].Center.Y));
            nr.Offset(-30, 6);
            // The repeater is labelled with the output's name.
            nr.Desc = io.Name;

            // Wires source to repeater, then repeater to each former target, so the data flow
            // stays the same.
            io.Parent.DoConnection(io, nr.Inputs["In"]);

            foreach (NodeIO connIO in cll)
            {
                nr.DoConnection(nr.Outputs["Out"], connIO);
            }

            CurrentProcess.Nodes.Add(nr);
            nr.Invalidate(false);
            SetChanged();
        }
        
        /// <summary>
        /// Stacks a list of nodes vertically without changing the X coordinates of the nodes.
        /// </summary>
        /// <param name="nodes"></param>
        public void StackVertically(List<Node> nodes)
        {
            // Each node's top is set 4 pixels below the previous node's bottom, in list order. A
            // previous bottom of 180 puts the next top at 184 while its X stays.
            if (nodes.Count > 1)
            {
                for (int i = 1; i < nodes.Count; i++)
                {
                    int pos = nodes[i - 1].BoundingBox.Bottom + 4;
                    nodes[i].Offset(0, -(pos - nodes[i].BoundingBox.Top));
                }

                // Unlike the align methods, an undo step is recorded only when something was
                // stacked.
                SetChanged();
            }

            Refresh();
        }
        /// <summary>
        /// Aligns a Node or list of Nodes at the same y coordinates as the outputs they are connected to.
        /// </summary>
        public void AlignInputs()
        {
            // Handles a single selection and a multi selection. AlignIO records its own undo step
            // per call, so this adds one more per branch on top of those.
            if (SelectedNode != null)
            {
                AlignIO(SelectedNode.Inputs.Values.ToList());
                SetChanged();
            }

            if (SelectedNodes.Count > 0)
            {
                for (int i = 0; i < SelectedNodes.Count; i++)
                {
                    AlignIO(SelectedNodes[i].Inputs.Values.ToList());
                }

                SetChanged();
            }

            Refresh();
        }
        /// <summary>
        /// Aligns a Node or list of Nodes at the same y coordinates as the inputs they are connected to.
        /// </summary>
        public void AlignOutputs()
        {
            // Relies on AlignIO's own SetChanged and records no extra step.
            if (SelectedNode != null)
            {
                AlignIO(SelectedNode.Outputs.Values.ToList());
            }

            if (SelectedNodes.Count > 0)
            {
                for (int i = 0; i < SelectedNodes.Count; i++)
                {
                    AlignIO(SelectedNodes[i].Outputs.Values.ToList());
                }
            }

            Refresh();
        }

        /// <summary>
        /// Moves the owning node vertically so the average centre of its connected ports meets the
        /// midpoint of the partner ports' range. Own ports at Y 100 and 120 (average 110) with
        /// partners at 200 and 261: the midpoint is 200+61/2 = 230 in integer maths, and the node
        /// moves down 120.
        /// </summary>
        private void AlignIO(List<NodeIO> nodeIOs)
        {
            List<int> refPoints = new List<int>();
            List<int> offsetPoints = new List<int>();

            foreach (NodeIO io in nodeIOs)
            {
                // Unconnected ports are ignored, so a node with no connections in the list does
                // not move.
                if (io.ConnectedNodes.Count > 0)
                {
                    refPoints.Add(io.Center.Y);

                    foreach (NodeIO io2 in io.ConnectedNodes)
                    {
                        offsetPoints.Add(io2.Center.Y);
                    }
                }
            }

            if (offsetPoints.Count > 0 && refPoints.Count > 0)
            {
                double offset = offsetPoints.Min() + (offsetPoints.Max() - offsetPoints.Min()) / 2;
                double refPoint = 0;

                foreach (int point in refPoints)
                {
                    refPoint = refPoint + point;
                }

                refPoint = (refPoint / refPoints.Count);

                // The count check ensures nodeIOs has at least one entry, which makes nodeIOs[0]
                // valid.
                nodeIOs[0].Parent.Offset(0, -((int)offset - (int)refPoint));
            }

            // An undo step is recorded even when nothing moved.
            SetChanged();
        }
        /// <summary>
        /// Copy the selected nodes to the clipboard.
        /// </summary>
        public void CopySelection()
        {
            if (BeforeChange != null) BeforeChange(this, new ChangeEventArgs());

            ClipboardNodes.Clear();

            // A single selection takes precedence; SelectedNodes is only copied when no single
            // node is selected, and an empty selection leaves the clipboard empty.
            if (SelectedNode != null)
            {
                Node newNode = SelectedNode.Clone();
                ClipboardNodes.Add(newNode);
            }
            else if (SelectedNodes.Count > 0)
            {
                // The multi-node copy goes through MiceProcess.CloneWithConnections and replaces
                // the list object itself.
                ClipboardNodes = MiceProcess.CloneWithConnections(SelectedNodes);
            }

            Refresh();

            if (AfterChange != null) AfterChange(this, new ChangeEventArgs());
            // OnCopy receives the same list that a later paste clones from.
            if (OnCopy != null) OnCopy(this, new CopyEventArgs(ClipboardNodes));
        }

        internal List<Node> GetClipboardNodes()
        {
            // Fresh clones each call, so callers can add them to another process without sharing
            // objects with the clipboard.
            if (ClipboardNodes != null)
            {
                return MiceProcess.CloneWithConnections(ClipboardNodes);
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Paste the nodes in the clipboard to the current process.
        /// </summary>
        /// <returns>True if the nodes where pasted, otherwise false.</returns>
        public bool PasteNodes()
        {
            // Clones again so the clipboard stays intact; an empty clipboard yields an empty list,
            // nothing changes and the result is false.
            List<Node> newNodes = MiceProcess.CloneWithConnections(ClipboardNodes);

            if (newNodes.Count > 0)
            {
                float xref = 0;
                float yref = 0;

                BeforeChange?.Invoke(this, new ChangeEventArgs());
                // Events are held back here because one SelectionChanged follows after the new
                // nodes are selected.
                UnselectAll(false);

                // Average top-left corner of the copies. Copies at X 100 and 300 average to 200;
                // with the pointer at X 500 the offset is -300, so they land at 400 and 600 and
                // keep their spacing.
                foreach (Node n in newNodes)
                {
                    xref += n.BoundingBox.X;
                    yref += n.BoundingBox.Y;
                }

                xref = xref / newNodes.Count;
                yref = yref / newNodes.Count;

                Point offset = new Point((int)(-(mouseLocation.X - xref)), -(int)(mouseLocation.Y - yref));

                List<string> notUsed = new List<string>();

                foreach (Node newNode in newNodes)
                {
                    // Filtered types are skipped and only their names are collected for the
                    // message.
                    if (!NodeTypeFilterList.Contains(newNode.NodeType))
                    {
                        newNode.Offset(offset);
                        newNode.IsSelected = true;
                        CurrentProcess.Nodes.Add(newNode);
                        newNode.UpdateStatus();

                        // The choice between single and multi selection uses the clone count
                        // before filtering, so two clones with one rejected still leave the
                        // survivor in SelectedNodes.
                        if (newNodes.Count > 1)
                        {
                            SelectedNodes.Add(newNode);
                        }
                        else
                        {
                            SelectedNode = newNode;
                        }
                    }
                    else
                    {
                        notUsed.Add(newNode.Name);
                    }
                }
                if (notUsed.Count > 0)
                {
                    // Names are de-duplicated and the wording switches between singular and plural
                    // on the distinct count.
                    Dialog.Message("Error", "The following " + (notUsed.Distinct().Count() > 1 ? "nodes are" : "node is") + " not usable in this process: " + string.Join(", ", notUsed.Distinct().ToArray()));
                }

                // A paste is a single undo step, however many nodes it adds.
                SetChanged();

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }

                Refresh();

                if (!LockEvents && AfterChange != null)
                {
                    AfterChange(this, new ChangeEventArgs());
                }
            }

            return newNodes.Count > 0;
        }
        #endregion

        #region Override
        protected override void OnMouseMove(MouseEventArgs e)
        {
            // Screen position divided by Zoom gives canvas units, the space in which nodes, notes
            // and the grid live.
            mouseLocation = new Point((int)(e.Location.X / Zoom), (int)(e.Location.Y / Zoom));
            // Delta from the previous position, expressed as old minus new. Offset moves by the
            // negative of its argument, so passing this delta makes items follow the pointer:
            // moving from (100,100) to (110,95) gives (-10,5) and the item moves 10 right and 5
            // up.
            Point offset = new Point(oldMousePosition.X - mouseLocation.X, oldMousePosition.Y - mouseLocation.Y);

            // Uses the static Control.MouseButtons, so the real button state is read even when a
            // mouse-up went elsewhere.
            if ((MouseButtons & MouseButtons.Left) == MouseButtons.Left)
            {
                switch (statusPanel)
                {
                    case PanelStatus.MoveNode:
                        {
                            if (!offset.IsEmpty && statusView == ViewStatus.Idle)
                            {
                                // Drags are ignored while panning, so a right and left drag
                                // together do not move the node twice.
                                SelectedNode.Offset(offset);
                                MovedItem = true;
                                Refresh();
                            }
                            break;
                        }
                    case PanelStatus.MoveNodes:
                        {
                            if (statusView == ViewStatus.Idle && !offset.IsEmpty)
                            {
                                foreach (Node n in SelectedNodes)
                                {
                                    n.Offset(offset);
                                }
                                MovedItem = true;
                                Refresh();
                            }
                            break;
                        }
                    case PanelStatus.MoveNote:
                        {
                            if (!offset.IsEmpty && statusView == ViewStatus.Idle)
                            {
                                SelectedNote.Offset(offset);
                                MovedItem = true;
                                Refresh();
                            }
                            break;
                        }
                    case PanelStatus.ScaleNote:
                        {
                            if (!offset.IsEmpty && statusView == ViewStatus.Idle)
                            {
                                SelectedNote.Scale(offset);
                                MovedItem = true;
                                Refresh();
                            }
                            break;
                        }
                    case PanelStatus.DoConnection:
                        {
                            if (statusView == ViewStatus.Idle)
                            {
                                // Checks nodes in order and stops at the first one that offers a
                                // target. The previous target's highlight is cleared before each
                                // check, so at most one input stays marked.
                                foreach (Node n in CurrentProcess.Nodes)
                                {
                                    if (selectedConnectionIONode != null)
                                    {
                                        selectedConnectionIONode.IsSelected = false;
                                    }

                                    selectedConnectionIONode = n.CheckConnection(selectedIONodes, mouseLocation);

                                    if (selectedConnectionIONode != null)
                                    {
                                        break;
                                    }
                                }

                                Refresh();
                            }
                            break;
                        }
                    case PanelStatus.DoMultiSelect:
                        {
                            if (statusView == ViewStatus.Idle)
                            {
                                int topLeftX = 0;
                                int topLeftY = 0;
                                int width = 0;
                                int height = 0;

                                // Normalises the rectangle whatever the drag direction. An anchor
                                // (100,50) and pointer (40,80) give a rectangle at (40,50) of size
                                // 60 by 30.
                                if (multiSelectPoint.X < mouseLocation.X)
                                {
                                    topLeftX = multiSelectPoint.X;
                                }
                                else
                                {
                                    topLeftX = mouseLocation.X;
                                }

                                if (multiSelectPoint.Y < mouseLocation.Y)
                                {
                                    topLeftY = multiSelectPoint.Y;
                                }
                                else
                                {
                                    topLeftY = mouseLocation.Y;
                                }

                                width = Math.Abs(multiSelectPoint.X - mouseLocation.X);
                                height = Math.Abs(multiSelectPoint.Y - mouseLocation.Y);

                                multiSelectRect = new Rectangle(topLeftX, topLeftY, width, height);

                                bool selectionChanged = false;

                                // Without Shift, a single selection is dropped when the band
                                // starts, and the band below decides the selection alone.
                                if ((SelectedNode != null) && (AddToSelection == false))
                                {
                                    SelectedNode.IsSelected = false;
                                    SelectedNode = null;
                                }

                                // With Shift, the single selection joins the list so the band adds
                                // to it.
                                if ((SelectedNode != null) && (AddToSelection == true))
                                {
                                    SelectedNodes.Add(SelectedNode);
                                    selectionChanged = true;
                                    SelectedNode = null;
                                }

                                foreach (Node n in CurrentProcess.Nodes)
                                {
                                    // Without Shift the band is authoritative: nodes entering it
                                    // are selected and nodes leaving it are deselected, so
                                    // shrinking the band shrinks the selection.
                                    if (AddToSelection == false)
                                    {
                                        if (n.BoundingBox.IntersectsWith(multiSelectRect) && !SelectedNodes.Contains(n))
                                        {
                                            n.IsSelected = true;
                                            SelectedNodes.Add(n);
                                            selectionChanged = true;
                                        }
                                        else if (!n.BoundingBox.IntersectsWith(multiSelectRect) && SelectedNodes.Contains(n))
                                        {
                                            n.IsSelected = false;
                                            SelectedNodes.Remove(n);
                                        }
                                    }
                                    else
                                    {
                                        // With Shift the band only adds; nodes already selected by
                                        // other means are left alone.
                                        if (n.BoundingBox.IntersectsWith(multiSelectRect) && !SelectedNodes.Contains(n) && !n.IsSelected)
                                        {
                                            n.IsSelected = true;
                                            SelectedNodes.Add(n);
                                            selectionChanged = true;
                                        }
                                    }
                                }

                                // Listeners hear only about additions; removals from the band do
                                // not raise the event.
                                if (selectionChanged && !LockEvents && SelectionChanged != null)
                                {
                                    SelectionChanged(this, new SelectionEventArgs());
                                }

                                Refresh();
                            }
                            break;
                        }
                }
            }
            else
            {
                // Any move without the left button ends the left-drag mode, which is also how
                // MoveNote and ScaleNote return to Idle.
                statusPanel = PanelStatus.Idle;
            }

            switch (statusView)
            {
                case ViewStatus.Idle:
                    {
                        // Hover tooltips. At most one show-or-hide change is applied per move,
                        // each followed by a repaint and a break.
                        foreach (Node n in CurrentProcess.Nodes)
                        {
                            if (n.RunError && n.IsErrorIconHit(mouseLocation) && !n.RunErrorDraw)
                            {
                                n.RunErrorDraw = true;
                                Refresh();
                                break;
                            }
                            else if (n.RunErrorDraw && !n.IsErrorIconHit(mouseLocation))
                            {
                                n.RunErrorDraw = false;
                                Refresh();
                                break;
                            }

                            if (n.Status == Node.NodeStatus.Ready || n.Status == Node.NodeStatus.Running)
                            {
                                if (n.IsRuntimeIconHit(mouseLocation))
                                {
                                    if (n.RuntimeMessage.Length > 0)
                                    {
                                        n.RuntimeMessageDraw = true;
                                        Refresh();
                                        break;
                                    }
                                    else
                                    {
                                        // A hovered runtime icon with no message skips the hide
                                        // check and moves on to the next node.
                                        continue;
                                    }
                                }
                            }

                            if (n.RuntimeMessageDraw && !n.IsRuntimeIconHit(mouseLocation))
                            {
                                n.RuntimeMessageDraw = false;
                                Refresh();
                                break;
                            }
                        }

                        // Spline highlighting is only tracked while no left drag is in progress.
                        if(statusPanel == PanelStatus.Idle)
                        {
                            Point p = mouseLocation;
                            if(UseScale)
                            {
                                // paintHelper was given the scale transform in Draw, so it
                                // receives screen coordinates, and the canvas point is multiplied
                                // back by Zoom.
                                p = new Point((int)(mouseLocation.X * Zoom), (int)(mouseLocation.Y * Zoom));
                            }
                            if (paintHelper.SplineHighlight(p))
                            {
                                if (paintHelper.IsSplineHighlighted)
                                {
                                    // A node under the pointer cancels a spline highlight, so
                                    // clicks on nodes are not taken as clicks on a spline passing
                                    // beneath them.
                                    foreach (Node n in CurrentProcess.Nodes)
                                    {
                                        if (n.IsHit(mouseLocation))
                                        {
                                            paintHelper.IsSplineHighlighted = false;
                                            break;
                                        }
                                    }
                                }

                                Refresh();
                            }
                            else
                            {
                                if (paintHelper.IsSplineHighlighted)
                                {
                                    foreach (Node n in CurrentProcess.Nodes)
                                    {
                                        if (n.IsHit(mouseLocation))
                                        {
                                            paintHelper.IsSplineHighlighted = false;
                                            Refresh();
                                            break;
                                        }
                                    }
                                }
                            }
                        }

                        break;
                    }
                case ViewStatus.Pan:
                    {
                        if (!offset.IsEmpty)
                        {
                            // Panning moves the grid, every node and every note by the delta;
                            // stored positions change and the undo step is recorded on nothing
                            // here.
                            grid.Offset(offset);

                            foreach (Node n in CurrentProcess.Nodes)
                            {
                                n.Offset(offset);
                            }

                            foreach (Note n in CurrentProcess.Notes)
                            {
                                n.Offset(offset);
                            }

                            // Marks the pan so the right-button release does not open the context
                            // menu.
                            MovedItem = true;

                            Refresh();
                        }

                        break;
                    }
            }

            // Stored after both switches so the next move computes its delta from this position.
            oldMousePosition = mouseLocation;
        }
        /// <summary>
        /// Unselect all nodes in the control.
        /// </summary>
        /// <param name="ThrowEvent">True if the SelectionChanged event should be raised, otherwise false.</param>
        public void UnselectAll(bool ThrowEvent)
        {
            // The branches are exclusive and only the first kind of selection found is cleared:
            // single node, then note, then the multi selection.
            if (this.SelectedNode != null)
            {
                SelectedNode.IsSelected = false;
                SelectedNode = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }
            }
            else if (SelectedNote != null)
            {
                SelectedNote.IsSelected = false;
                SelectedNote = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }
            }
            else if(SelectedNodes.Count > 0)
            {
                foreach (Node n in SelectedNodes)
                {
                    // Clearing a multi selection raises no event of its own; only the ThrowEvent
                    // check below can report it.
                    n.IsSelected = false;
                }
                SelectedNodes.Clear();
            }

            // With ThrowEvent set, listeners may get a second SelectionChanged after one already
            // raised above.
            if (ThrowEvent && !LockEvents && SelectionChanged != null) 
            {
                SelectionChanged(this, new SelectionEventArgs());
            }

            Refresh();
        }

        private void CheckNodeSelection(Point p)
        {
            // Every left click records the anchor, so a rubber band that starts on empty space
            // begins here.
            multiSelectPoint = new Point(p.X, p.Y);

            // Walks from the end because later nodes are painted on top, so the topmost node under
            // the pointer wins.
            for (int i = CurrentProcess.Nodes.Count - 1; i >= 0; i--)
            {
                Node n = CurrentProcess.Nodes[i];

                if (n.IsHit(p))
                {
                    // Clicking an already selected node keeps the selection so it can be dragged.
                    // Shift-clicking a member of a multi selection removes it instead, and when
                    // one node remains it becomes SelectedNode.
                    if (n == SelectedNode || SelectedNodes.Contains(n))
                    {
                        if (SelectedNodes.Contains(n) && AddToSelection)
                        {
                            n.IsSelected = false;
                            SelectedNodes.Remove(n);

                            if (SelectedNodes.Count == 1)
                            {
                                SelectedNode = SelectedNodes.First();
                                SelectedNodes.Clear();
                            }

                            if (!LockEvents && SelectionChanged != null)
                            {
                                SelectionChanged(this, new SelectionEventArgs());
                            }
                        }

                        return;
                    }

                    // A plain click makes n the single selection and clears any multi selection.
                    if (!AddToSelection)
                    {
                        if (SelectedNode != null)
                        {
                            SelectedNode.IsSelected = false;
                        }

                        SelectedNode = n;
                        SelectedNode.IsSelected = true;

                        if (SelectedNodes.Count > 0)
                        {
                            foreach (Node nn in SelectedNodes)
                            {
                                nn.IsSelected = false;
                            }

                            SelectedNodes.Clear();
                        }
                    }
                    else
                    {
                        // A Shift-click extends an existing selection. With nothing selected
                        // before, it selects nothing and the click falls through to the rubber
                        // band.
                        if (SelectedNode != null)
                        {
                            SelectedNodes.Add(SelectedNode);
                            SelectedNode = null;
                        }

                        if (SelectedNodes.Count > 0)
                        {
                            n.IsSelected = true;
                            SelectedNodes.Add(n);
                        }
                    }

                    if (!LockEvents && SelectionChanged != null)
                    {
                        SelectionChanged(this, new SelectionEventArgs());
                    }

                    return;
                }
            }

            // A click on empty space without Shift drops the single selection.
            if ((SelectedNode != null) && (AddToSelection == false))
            {
                SelectedNode.IsSelected = false;
                SelectedNode = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }
            }

            // Without Shift the multi selection is cleared too, so a new rubber band starts from
            // nothing.
            if (!AddToSelection)
            {
                foreach (Node n in SelectedNodes)
                {
                    if (n.IsHit(p))
                    {
                        return;
                    }
                }

                foreach (Node n in SelectedNodes)
                {
                    n.IsSelected = false;
                }
                SelectedNodes.Clear();

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }
            }
        }

        private Node HitNode(Point p)
        {
            // Same top-down order as CheckNodeSelection, returning the topmost hit or null.
            for (int i = CurrentProcess.Nodes.Count - 1; i >= 0; i--)
            {
                if (CurrentProcess.Nodes[i].IsHit(p))
                {
                    return CurrentProcess.Nodes[i];
                }
            }
            return null;
        }

        private void CheckNoteSelection(Point p)
        {
            // Notes are only selectable while no node is selected. Because this runs after
            // CheckNodeSelection, a click on a node wins over a note beneath it.
            if (this.SelectedNode == null && SelectedNodes.Count == 0)
            {
                // Last in the list is drawn on top, so searching backwards picks the topmost note.
                for (int i = CurrentProcess.Notes.Count - 1; i > -1; i--)
                {
                    if (CurrentProcess.Notes[i].IsHit(p))
                    {
                        if (SelectedNote != null)
                        {
                            SelectedNote.IsSelected = false;
                        }

                        CurrentProcess.Notes[i].IsSelected = true;
                        SelectedNote = CurrentProcess.Notes[i];

                        if (!LockEvents && SelectionChanged != null)
                        {
                            SelectionChanged(this, new SelectionEventArgs());
                        }
                        return;
                    }
                }
            }

            // Reached on a miss or while nodes are selected; the note selection is dropped.
            if (SelectedNote != null)
            {
                SelectedNote.IsSelected = false;
                SelectedNote = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }
            }
        }

        private bool CheckNodeIOSelection(Point p)
        {
            // Starts empty on every click, so a stale drag set never carries over.
            selectedIONodes.Clear();

            foreach (Node n in CurrentProcess.Nodes)
            {
                NodeIO io = n.IsOutputHit(p);
                if (io != null)
                {
                    selectedIONodes.Add(io);
                    io.IsSelected = true;

                    // In a multi selection, the same-named output of the same type on every other
                    // selected node of the same runtime type is picked too, so one drag wires them
                    // all to a single target.
                    if (SelectedNodes.Count > 1)
                    {
                        foreach (Node n2 in SelectedNodes)
                        {
                            if (n2.GetType() == n.GetType() && n2 != n)
                            {
                                if (n2.Outputs.ContainsKey(io.Name))
                                {
                                    if (n2.Outputs[io.Name].ValueType == io.ValueType)
                                    {
                                        NodeIO io2 = n2.Outputs[io.Name];
                                        selectedIONodes.Add(io2);
                                        io2.IsSelected = true;
                                    }
                                }
                            }
                        }
                    }
                }

                // Returns at the first node that has a hit output, so an output covered by another
                // node is never chosen.
                if (selectedIONodes.Count > 0) return true;
            }

            if (selectedIONodes.Count > 0)
            {
                SelectedNode.IsSelected = false;
                SelectedNode = null;
            }


            return false;
        }
        /// <returns>The process screenshot.</returns>
        public Bitmap GetProcessScreenshot()
        {
            // The bitmap matches the control's pixel size and is returned to the caller, who owns
            // and disposes it.
            Bitmap screenshot = new Bitmap(Width, Height, PixelFormat.Format32bppPArgb);

            using (Graphics g = Graphics.FromImage(screenshot))
            {
                // drawGrid is false, so the image shows nodes, notes and connections on a plain
                // background.
                DrawScreenshot(g, false);
            }

            return screenshot;
        }
        protected override void OnDoubleClick(EventArgs e)
        {
            // A highlighted spline takes precedence over editing the selected node.
            if (paintHelper.IsSplineHighlighted)
            {
                PaintHelper.NodeConnectionDefinition def = paintHelper.GetSelectedSpline();
                foreach (Node n in CurrentProcess.Nodes)
                {
                    foreach (NodeIO io in n.Outputs.Values)
                    {
                        // The spline is identified by output ID and target ID. DoConnection is
                        // issued on that pair, and the method returns after the first match with
                        // one undo step.
                        if (io.ID == def.id1)
                        {
                            foreach (NodeIO cIO in io.ConnectedNodes)
                            {
                                if (cIO.ID == def.id2)
                                {
                                    io.Parent.DoConnection(io, cIO);
                                    paintHelper.IsSplineHighlighted = false;
                                    Refresh();
                                    SetChanged();
                                    return;
                                }
                            }
                        }
                    }
                }
            }
            else if (SelectedNode != null)
            {
                // Only a single selection asks for an editor.
                RequestEdit?.Invoke(this, new EditEventArgs(SelectedNode));
            }
        }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            // The base runs first so MouseDown subscribers see the click before the selection
            // changes.
            base.OnMouseDown(e);

            // Canvas coordinates for hit testing; the Evaluate strip below uses unscaled
            // e.Location instead.
            Point p = new Point((int)(e.Location.X / Zoom), (int)(e.Location.Y / Zoom));

            switch (e.Button)
            {
                case MouseButtons.Left:
                    {
                        // Pressing on an output starts a connection drag and drops the spline
                        // highlight, so the spline branch below is not taken.
                        if (CheckNodeIOSelection(p))
                        {
                            statusPanel = PanelStatus.DoConnection;
                            paintHelper.IsSplineHighlighted = false;
                        }

                        // With a repeater selected and a spline highlighted, selection is
                        // re-checked only when the click hits a node, so a click elsewhere keeps
                        // the repeater selected.
                        if(paintHelper.IsSplineHighlighted && SelectedNode != null && SelectedNode.NodeType == Node.NodeTypes.Repeater)
                        {
                            if(HitNode(p) != null)
                            {
                                CheckNodeSelection(p);
                                CheckNoteSelection(p);
                            }
                        } else
                        {
                            CheckNodeSelection(p);
                            CheckNoteSelection(p);
                        }

                        Refresh();

                        // The rest only applies when no connection drag has started.
                        if (statusPanel == PanelStatus.Idle)
                        {
                            // The bottom 17 screen pixels act as a run button whatever the zoom.
                            // For a 241-pixel-high control, clicks at Y 224 and below start an
                            // evaluation, or request an abort if one is running.
                            if (e.Location.Y >= Height - 17)
                            {
                                if (!CurrentProcess.Evaluating)
                                {
                                    Evaluate();
                                }
                                else
                                {
                                    CurrentProcess.Aborting = true;
                                }

                                return;
                            }

                            // Alt-click on a highlighted spline inserts a repeater into that
                            // connection.
                            if(paintHelper.IsSplineHighlighted && (ModifierKeys & Keys.Alt) == Keys.Alt)
                            {
                                AddRepeaterToSpline();
                                return;
                            }

                            // A selected note is handled before nodes; pressing its scale handle
                            // resizes it, anywhere else on it moves it.
                            if (SelectedNote != null)
                            {
                                if (SelectedNote.IsScaleHit(p))
                                {
                                    statusPanel = PanelStatus.ScaleNote;
                                }
                                else
                                {
                                    statusPanel = PanelStatus.MoveNote;
                                }
                            }
                            else if (SelectedNode != null && !AddToSelection)
                            {
                                // The later mouse moves drag SelectedNode; with Ctrl held the node
                                // dragged is a fresh copy.
                                statusPanel = PanelStatus.MoveNode;

                                if (QuickCopy)
                                {
                                    // A plain quick copy adds an unconnected clone 10 pixels right
                                    // and down; the clone becomes the dragged selection and the
                                    // original stays put.
                                    if (!QuickCopyAttached)
                                    {
                                        Node newNode = SelectedNode.Clone();
                                        CurrentProcess.Nodes.Add(newNode);
                                        SelectedNode.IsSelected = false;
                                        newNode.IsSelected = true;
                                        SelectedNode = newNode;
                                        newNode.Offset(-10, -10);
                                        SetChanged();
                                        Refresh();

                                        if (!LockEvents && SelectionChanged != null)
                                        {
                                            SelectionChanged(this, new SelectionEventArgs());
                                        }
                                    }
                                    else
                                    {
                                        Node newNode = SelectedNode.Clone();

                                        newNode.Offset(-10, -10);
                                        CurrentProcess.Nodes.Add(newNode);
                                        // The attached copy keeps outgoing links only to
                                        // multi-inputs, so targets with a single input stay fed by
                                        // the original.
                                        foreach (NodeIO io in SelectedNode.Outputs.Values)
                                        {
                                            foreach (NodeIO io2 in io.ConnectedNodes)
                                            {
                                                if (io2.IsMultiInput)
                                                {
                                                    newNode.DoConnection(newNode.Outputs[io.Name], io2);
                                                }
                                            }
                                        }

                                        // Every incoming link is duplicated, so the copy receives
                                        // the same inputs as the original.
                                        foreach (NodeIO io in SelectedNode.Inputs.Values)
                                        {
                                            foreach (NodeIO io2 in io.ConnectedNodes)
                                            {
                                                io2.Parent.DoConnection(io2, newNode.Inputs[io.Name]);
                                            }
                                        }

                                        SelectedNode.IsSelected = false;
                                        newNode.IsSelected = true;
                                        SelectedNode = newNode;
                                        SetChanged();
                                        Refresh();

                                        if (!LockEvents && SelectionChanged != null)
                                        {
                                            SelectionChanged(this, new SelectionEventArgs());
                                        }
                                    }
                                }
                            }
                            else if (SelectedNodes.Count > 0 && !AddToSelection)
                            {
                                // Moving a multi selection also clears the spline highlight.
                                statusPanel = PanelStatus.MoveNodes;

                                paintHelper.IsSplineHighlighted = false;

                                if (QuickCopy)
                                {
                                    if (!QuickCopyAttached)
                                    {
                                        // Unattached group copy: clones are taken through
                                        // CloneWithConnections, shifted 10 pixels right and down,
                                        // and become the new selection.
                                        List<Node> newNodes = MiceProcess.CloneWithConnections(SelectedNodes);
                                        foreach (Node n in SelectedNodes)
                                        {
                                            n.IsSelected = false;
                                        }

                                        foreach (Node n in newNodes)
                                        {
                                            n.IsSelected = true;
                                            n.Invalidate(false);
                                            n.Offset(-10, -10);
                                            CurrentProcess.Nodes.Add(n);
                                        }

                                        SelectedNodes = newNodes;

                                        SetChanged();
                                        Refresh();
                                    }
                                    else
                                    {
                                        // Maps each original to its clone so links inside the
                                        // selection can be rebuilt between clones.
                                        Dictionary<Node, Node> replacingNodes = new Dictionary<Node, Node>();

                                        foreach (Node n in SelectedNodes)
                                        {
                                            n.IsSelected = false;

                                            Node newNode = n.Clone();

                                            newNode.Offset(-10, -10);
                                            newNode.IsSelected = true;

                                            replacingNodes.Add(n, newNode);
                                            CurrentProcess.Nodes.Add(newNode);

                                            foreach (NodeIO io in n.Outputs.Values)
                                            {
                                                foreach (NodeIO io2 in io.ConnectedNodes)
                                                {
                                                    // Outputs are copied only to multi-inputs outside
                                                    // the selection; links inside the selection are
                                                    // rebuilt from the input side below.
                                                    if (io2.IsMultiInput && SelectedNodes.Contains(io2.Parent) == false)
                                                    {
                                                        newNode.DoConnection(newNode.Outputs[io.Name], io2);
                                                    }
                                                }
                                            }
                                        }

                                        foreach (Node n in SelectedNodes)
                                        {
                                            foreach (NodeIO io in n.Inputs.Values)
                                            {
                                                foreach (NodeIO io2 in io.ConnectedNodes)
                                                {
                                                    // Inputs fed from outside get the same outside
                                                    // source. Inputs fed from inside the selection are
                                                    // fed by the clone of that source, so the copied
                                                    // group is wired like the original.
                                                    if (SelectedNodes.Contains(io2.Parent) == false)
                                                    {
                                                        io2.Parent.DoConnection(io2, replacingNodes[n].Inputs[io.Name]);
                                                        replacingNodes[n].Invalidate(false);
                                                    }
                                                    else
                                                    {
                                                        replacingNodes[io2.Parent].DoConnection(replacingNodes[io2.Parent].Outputs[io2.Name], replacingNodes[n].Inputs[io.Name]);
                                                        replacingNodes[n].Invalidate(false);
                                                    }
                                                }
                                            }
                                        }

                                        // The clones become the dragged selection; the
                                        // dictionary's value order gives the list order.
                                        SelectedNodes = replacingNodes.Values.ToList();

                                        SetChanged();
                                        Refresh();
                                    }
                                }
                            }
                            else
                            {
                                // Pressing on nothing starts a rubber band.
                                if (statusPanel == PanelStatus.Idle)
                                {
                                    statusPanel = PanelStatus.DoMultiSelect;
                                }
                            }
                        }

                        break;
                    }
                case MouseButtons.Right:
                    {
                        if (statusView == ViewStatus.Idle)
                        {
                            // The right button starts panning; the context menu is decided on
                            // release.
                            statusView = ViewStatus.Pan;
                        }
                        break;
                    }
            }

        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            switch (e.Button)
            {
                case MouseButtons.Left:
                    switch (statusPanel)
                    {
                        case PanelStatus.MoveNode:
                            {
                                statusPanel = PanelStatus.Idle;

                                // One undo step per drag, and only if the drag actually moved
                                // something.
                                if (MovedItem)
                                {
                                    SetChanged();
                                }
                                MovedItem = false;

                                break;
                            }
                        case PanelStatus.MoveNodes:
                            {
                                statusPanel = PanelStatus.Idle;

                                if (MovedItem)
                                {
                                    SetChanged();
                                }
                                MovedItem = false;

                                break;
                            }
                        case PanelStatus.DoConnection:
                            {
                                if (selectedIONodes.Count > 0)
                                {
                                    // Each dragged output is connected to the target under the
                                    // pointer and one undo step is recorded.
                                    if (selectedConnectionIONode != null)
                                    {
                                        foreach (NodeIO io in selectedIONodes)
                                        {
                                            io.Parent.DoConnection(io, selectedConnectionIONode);
                                            io.IsSelected = false;
                                        }

                                        selectedIONodes.Clear();
                                        selectedConnectionIONode.IsSelected = false;
                                        selectedConnectionIONode = null;
                                        SetChanged();
                                    }

                                    // Releasing over no valid target only clears the highlights;
                                    // nothing is connected.
                                    if (selectedIONodes.Count > 0)
                                    {
                                        foreach (NodeIO io in selectedIONodes)
                                        {
                                            io.IsSelected = false;
                                        }

                                        selectedIONodes.Clear();
                                    }
                                }

                                statusPanel = PanelStatus.Idle;
                                Refresh();
                                break;
                            }
                        case PanelStatus.DoMultiSelect:
                            {
                                statusPanel = PanelStatus.Idle;

                                // A rubber band that caught exactly one node turns it into
                                // SelectedNode, following the single-selection convention.
                                if (SelectedNodes.Count == 1)
                                {
                                    SelectedNode = SelectedNodes.First();
                                    SelectedNodes.Clear();
                                    if (!LockEvents && SelectionChanged != null)
                                    {
                                        SelectionChanged(this, new SelectionEventArgs());
                                    }
                                }

                                Refresh();

                                break;
                            }
                        case PanelStatus.MoveNote:
                            {
                                // statusPanel is not reset here; the next mouse move without the
                                // left button returns it to Idle.
                                if (MovedItem) SetChanged();
                                MovedItem = false;
                                break;
                            }
                        case PanelStatus.ScaleNote:
                            {
                                if (MovedItem) SetChanged();
                                MovedItem = false;
                                break;
                            }
                    }
                    break;
                case MouseButtons.Right:
                    {
                        if (statusView == ViewStatus.Pan)
                        {
                            statusView = ViewStatus.Idle;

                            // A right click without panning asks the host for a context menu; a
                            // right drag that panned does not.
                            if(!MovedItem)
                            {
                                RequestRightClickMenu?.Invoke(this, new ChangeEventArgs());
                            }
                            MovedItem = false;
                        }
                        break;
                    }
            }

            // The base runs last, so MouseUp subscribers see the state after the drag was
            // committed.
            base.OnMouseUp(e);
        }

        private void AddRepeaterToSpline()
        {
            // The highlighted spline is identified by the output ID and target ID, as in
            // OnDoubleClick.
            PaintHelper.NodeConnectionDefinition def = paintHelper.GetSelectedSpline();
            bool done = false;
            foreach (Node n in CurrentProcess.Nodes)
            {
                foreach (NodeIO io in n.Outputs.Values)
                {
                    if (io.ID == def.id1)
                    {
                        foreach (NodeIO cIO in io.ConnectedNodes)
                        {
                            if (cIO.ID == def.id2)
                            {
                                NodeIORepeater nr = new NodeIORepeater(io.ValueType);
                                CurrentProcess.Nodes.Add(nr);
                                // DoConnection is issued on the existing pair before the repeater
                                // is wired in between.
                                io.Parent.DoConnection(io, cIO);
                                paintHelper.IsSplineHighlighted = false;

                                // Source and target are picked from the ports' IsInput flags; the
                                // names are used as they stand.
                                NodeIO InputNode = io.IsInput ? cIO : io;
                                NodeIO OutputNode = io.IsInput ? io : cIO;
                                
                                // The label is the source port's name, or the description of the
                                // source node when that node is itself a repeater.
                                if(InputNode.Parent.NodeType != Node.NodeTypes.Repeater)
                                {
                                    nr.Desc = InputNode.Name;
                                }
                                else
                                {
                                    nr.Desc = InputNode.Parent.Description;
                                }

                                // The repeater's bounds are updated first so the sizes used in the
                                // offset below are valid.
                                paintHelper.UpdateBounds(nr);

                                // Moves the repeater by the pointer position minus half its size.
                                nr.Offset(-mouseLocation.X + (nr.BoundingBox.Width / 2), -mouseLocation.Y + (nr.BoundingBox.Height / 2));

                                InputNode.Parent.DoConnection(InputNode, nr.Inputs["In"]);
                                nr.DoConnection(nr.Outputs["Out"], OutputNode);

                                done = true;
                                break;
                            }
                        }
                        // Stops searching the other outputs of this node once the matching output
                        // was checked.
                        break;
                    }
                }

                // One repaint and one undo step after a successful insert; otherwise nothing
                // changes.
                if (done)
                {
                    Refresh();
                    SetChanged();
                    break;
                }
            }
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);

            // Zooms out in 0.1 steps while Zoom is above 0.2, and zooms in only while below 1, so
            // wheel zoom never exceeds 1.
            if (e.Delta < 0 && Zoom > 0.2)
            {
                float newZoom = Zoom - 0.1f;
                float xl = e.Location.X / Zoom;
                float yl = e.Location.Y / Zoom;
                float xn = e.Location.X / newZoom;
                float yn = e.Location.Y / newZoom;

                // Keeps the canvas point under the cursor fixed. At cursor X 200 going from Zoom 1
                // to 0.9: xl is 200, xn is 222.2, the offset is -22 and every item moves 22 right,
                // so canvas point 200 lands at 222, which is 200 on screen.
                Point offset = new Point((int)(xl - xn), (int)(yl - yn));

                grid.Offset(offset);

                foreach (Node n in CurrentProcess.Nodes)
                {
                    n.Offset(offset);
                }

                foreach (Note n in CurrentProcess.Notes)
                {
                    n.Offset(offset);
                }

                // The pointer fields are reset to the new scale so the next mouse move does not
                // see a jump as a drag.
                mouseLocation = new Point((int)(e.Location.X / newZoom), (int)(e.Location.Y / newZoom));
                oldMousePosition = mouseLocation;

                // SetScale rounds the value to one decimal, resizes the grid and repaints.
                SetScale(Zoom - 0.1f);
            }
            else if (e.Delta > 0 && Zoom < 1)
            {
                float newZoom = Zoom + 0.1f;
                float xl = e.Location.X / Zoom;
                float yl = e.Location.Y / Zoom;
                float xn = e.Location.X / newZoom;
                float yn = e.Location.Y / newZoom;

                Point offset = new Point((int)(xl - xn), (int)(yl - yn));

                grid.Offset(offset);

                foreach (Node n in CurrentProcess.Nodes)
                {
                    n.Offset(offset);
                }

                foreach (Note n in CurrentProcess.Notes)
                {
                    n.Offset(offset);
                }

                mouseLocation = new Point((int)(e.Location.X / newZoom), (int)(e.Location.Y / newZoom));
                oldMousePosition = mouseLocation;

                SetScale(Zoom + 0.1f);
            }
        }

        protected override void OnPaint(PaintEventArgs e)
        {
            // A drawing failure is caught so the control shows the message instead of letting the
            // exception escape the paint.
            try
            {
                Draw(e.Graphics);
            } catch (Exception ex)
            {
                // Clears to the background and shows "Draw Error!" centred with the exception
                // message beneath it.
                Graphics g = e.Graphics;
                g.Clear(BackColor);
                var errorFont = new System.Drawing.Font("Arial", 40);
                var errorFont2 = new System.Drawing.Font("Arial", 20);
                SizeF strSize = g.MeasureString("Draw Error!", errorFont);
                g.DrawString("Draw Error!", errorFont, new SolidBrush(Color.FromArgb(190, 244, 244, 244)), (Width / 2) - (strSize.Width / 2), (Height / 2) - (strSize.Height / 2));
                g.DrawString(ex.Message, errorFont2, new SolidBrush(Color.FromArgb(190, 244, 244, 244)), new RectangleF((Width / 2) * 0.1f, (Height/2) + strSize.Height + 20, Width - ((Width/2) * 0.1f), (Height / 2) - strSize.Height - 40));
            }
            
        }

        private void Draw(Graphics g)
        {
            // Fast settings for live painting; the screenshot path uses high-quality ones.
            g.CompositingQuality = CompositingQuality.HighSpeed;
            g.SmoothingMode = SmoothingMode.None;
            g.PixelOffsetMode = PixelOffsetMode.Default;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;

            g.Clear(BackColor);
            // Resets paintHelper's connection state each frame before the connections are painted
            // again.
            paintHelper.ClearConnections();

            if (UseScale)
            {
                // The transform scales everything, so paint code works purely in canvas units.
                g.ScaleTransform(Zoom, Zoom);
                paintHelper.SetScaleTransform(Zoom, Zoom);
            }

            // Back-to-front order: grid, node shadows, notes, splines, the in-progress connection,
            // nodes, tooltips, rubber band and finally the drag preview.
            grid.Paint(g);

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNodeDropShadow(n, g);
            }

            foreach (Note n in CurrentProcess.Notes)
            {
                paintHelper.PaintNote(n, g);
            }

            // Only splines are anti-aliased; node bodies are drawn with smoothing off.
            g.SmoothingMode = SmoothingMode.HighQuality;

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNodeConnections(n, g);
            }

            if (statusPanel == PanelStatus.DoConnection)
            {
                if (selectedIONodes.Count > 0)
                {
                    foreach (NodeIO io in selectedIONodes)
                    {
                        paintHelper.DrawConnectingSpline(g, io.Center, mouseLocation, io);
                    }
                }
            }

            g.SmoothingMode = SmoothingMode.None;

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNode(n, g);
            }

            // Tooltips are painted after all nodes so they are not covered by nodes later in the
            // list; an error tooltip takes precedence over a runtime message.
            foreach (Node n in CurrentProcess.Nodes)
            {
                g.SmoothingMode = SmoothingMode.HighQuality;
                if (n.RunErrorDraw)
                {
                    paintHelper.PaintNodeErrorMessage(n, g);
                }
                else if (n.RuntimeMessageDraw)
                {
                    paintHelper.PaintNodeRuntimeMessage(n, g);
                }
                g.SmoothingMode = SmoothingMode.None;
            }

            if (statusPanel == PanelStatus.DoMultiSelect)
            {
                paintHelper.DrawMultiSelectRect(g, multiSelectRect);
            }

            if (dragOver)
            {
                foreach (Node n in DragNodes)
                {
                    paintHelper.PaintNodeDropShadow(n, g);
                }

                foreach (Node n in DragNodes)
                {
                    paintHelper.PaintNode(n, g);
                }
            }

            // The inverse scale undoes the transform on the shared Graphics before it is returned.
            if (UseScale)
            {
                g.ScaleTransform(1f / Zoom, 1f / Zoom);
            }
        }

        private void DrawScreenshot(Graphics g, bool drawGrid)
        {
            // High-quality rendering for the exported image.
            g.CompositingQuality = CompositingQuality.HighQuality;
            g.SmoothingMode = SmoothingMode.HighQuality;
            g.PixelOffsetMode = PixelOffsetMode.HighQuality;
            g.InterpolationMode = InterpolationMode.HighQualityBilinear;

            g.Clear(BackColor);

            // Unlike Draw, no scale is passed to paintHelper here.
            if (UseScale)
            {
                g.ScaleTransform(Zoom, Zoom);
            }

            if (drawGrid)
            {
                grid.Paint(g);
            }

            // Notes are painted before node shadows here, whereas Draw paints shadows first.
            foreach (Note n in CurrentProcess.Notes)
            {
                paintHelper.PaintNote(n, g);
            }

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNodeDropShadow(n, g);
            }

            g.SmoothingMode = SmoothingMode.AntiAlias;

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNodeConnections(n, g);
            }

            if (statusPanel == PanelStatus.DoConnection)
            {
                if (selectedIONodes.Count > 0)
                {
                    foreach (NodeIO io in selectedIONodes)
                    {
                        paintHelper.DrawConnectingSpline(g, io.Center, mouseLocation, io);
                    }
                }
            }

            g.SmoothingMode = SmoothingMode.None;

            foreach (Node n in CurrentProcess.Nodes)
            {
                paintHelper.PaintNode(n, g);
            }

            foreach (Node n in CurrentProcess.Nodes)
            {
                if (n.RunErrorDraw)
                {
                    paintHelper.PaintNodeErrorMessage(n, g);
                }
                else if (n.RuntimeMessageDraw)
                {
                    paintHelper.PaintNodeRuntimeMessage(n, g);
                }
            }

            if (statusPanel == PanelStatus.DoMultiSelect)
            {
                paintHelper.DrawMultiSelectRect(g, multiSelectRect);
            }

            if (dragOver)
            {
                foreach (Node n in DragNodes)
                {
                    paintHelper.PaintNodeDropShadow(n, g);
                }

                foreach (Node n in DragNodes)
                {
                    paintHelper.PaintNode(n, g);
                }
            }

            if (UseScale)
            {
                g.ScaleTransform(1f / Zoom, 1f / Zoom);
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // Null checks are needed because the designer's Size assignment fires this before
            // Initialize has created grid and paintHelper.
            if (grid != null)
            {
                // Keeps the grid sized in canvas units, as SetScale does.
                grid.Resize((int)((float)Width / Zoom), (int)((float)Height / Zoom), (int)((float)Bottom / Zoom), (int)((float)Right / Zoom));
            }

            if(paintHelper != null) paintHelper.OnSizeChanged(Width, Height);

            base.OnSizeChanged(e);
        }

        /// <summary>
        /// Deletes the selected Nodes.
        /// </summary>
        public void DeleteSelectedNodes()
        {
            // Deleting requires an idle panel and no evaluation. Evaluating is raised for the
            // duration, which blocks Evaluate, Undo and the other guarded actions meanwhile.
            if (CurrentProcess.Evaluating == false && SelectedNode != null && statusPanel == PanelStatus.Idle)
            {
                BeforeDelete?.Invoke(this, new ChangeEventArgs());

                CurrentProcess.Evaluating = true;
                DeleteNode(SelectedNode);
                SelectedNode = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }

                Refresh();
                CurrentProcess.Evaluating = false;
                SetChanged();
            }

            // This can also run in the same call after the single node was deleted, so both
            // selections are removed at once.
            if (CurrentProcess.Evaluating == false && SelectedNode == null && statusPanel == PanelStatus.Idle && (SelectedNodes.Count > 0))
            {
                BeforeDelete?.Invoke(this, new ChangeEventArgs());

                CurrentProcess.Evaluating = true;

                foreach (Node n in SelectedNodes)
                {
                    DeleteNode(n);
                }

                SelectedNodes.Clear();

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }

                Refresh();
                CurrentProcess.Evaluating = false;
                SetChanged();
            }

            // A selected note is deleted whatever the panel state or evaluation.
            if (this.SelectedNote != null)
            {
                SelectedNote.IsSelected = false;

                DeleteNote(this.SelectedNote);
                SelectedNote = null;

                if (!LockEvents && SelectionChanged != null)
                {
                    SelectionChanged(this, new SelectionEventArgs());
                }

                SetChanged();
                Refresh();
            }
        }

        private void DeleteNote(Note note)
        {
            // The note is removed from the list before it is disposed.
            CurrentProcess.Notes.Remove(note);
            note.Dispose();
        }

        private void DeleteNode(Node node)
        {
            // The node is disposed before it is removed from the list.
            node.Dispose();
            CurrentProcess.Nodes.Remove(node);
        }

        /// <summary>
        /// Evaluates the current process.
        /// </summary>
        public void Evaluate()
        {
            // Collects once before the run starts.
            GC.Collect();

            // Subscribe to node events in case any node in the process supports it.
            CurrentProcess.NodeEvent -= ProcessNodeEvent;
            // Unsubscribing first keeps repeated evaluations from stacking duplicate handlers.
            CurrentProcess.NodeEvent += ProcessNodeEvent;

            // Group and node-attached views refuse with a message. The subscription above still
            // happens before this check.
            if (AttachedToGroup)
            {
                Dialog.Message("Group Process", "This is a group process and can't be evaluated directly, evaluate the process that contains the group or copy the nodes into a new process to evaluate.");
                return;
            }

            if (AttachedToNode)
            {
                Dialog.Message("Evaluation", "This process cant evaluate in a normal way.");
                return;
            }

            // Any node flagged with a load error blocks the run. Only when none is flagged is the
            // process-level flag cleared, so the loop runs just once.
            if (CurrentProcess.LoadError)
            {
                foreach (Node n in CurrentProcess.Nodes)
                {
                    if (n.LoadError)
                    {
                        Dialog.Message("ERROR!", "This older process contains nodes that was changed since you saved the process you are trying to evaluate. Before you can evaluate the process you need to replace all nodes marked with a red background with the new nodes.");
                        return;
                    }
                }

                CurrentProcess.LoadError = false;
            }

            // A second call while a run is active does nothing.
            if (!CurrentProcess.Evaluating)
            {
                Stopwatch timer = new Stopwatch();
                string format = @"hh':'mm':'ss";

                if (!LockEvents && BeforeEvaluation != null)
                {
                    BeforeEvaluation(this, new EvaluationEventArgs());
                }

                SetStatusRunning("Evaluating");
                // The completion status at start is kept for the final "from … to …" message.
                string startStatus = CurrentProcess.GetCompletionStatusString();

                timer.Start();
                // The loop below waits on CurrentProcess.Evaluating, so this method returns only
                // after the run has finished or been aborted.
                CurrentProcess.Run();

                if (!LockEvents && Evaluating != null)
                {
                    Evaluating(this, new EvaluationEventArgs());
                }

                int gcCounter = 0;
                // Application.DoEvents keeps painting and input alive, so the Space key and the
                // bottom strip can request an abort while the loop polls.
                while (CurrentProcess.Evaluating)
                {
                    // No messages are pumped and no status is set once disposal has begun; the
                    // loop only sleeps.
                    if (!Disposing)
                    {
                        System.Windows.Forms.Application.DoEvents();
                        if (!CurrentProcess.Aborting)
                        {
                            SetStatusRunning("Evaluating " + CurrentProcess.GetCompletionStatusString() + " " + timer.Elapsed.ToString(format) + (CurrentProcess.MemoryEfficientEvaluation ? " [GARBAGE COLLECTED]" : ""));
                        }
                        else
                        {
                            SetStatusWarning("Aborting...");
                        }
                    }

                    // A 16 ms sleep gives roughly sixty polls per second.
                    System.Threading.Thread.Sleep(16);
                    gcCounter++;

                    // Triggers on the 301st poll, so a collection runs about every 4.8 seconds of
                    // sleep time plus the time spent pumping messages.
                    if (gcCounter > 300)
                    {
                        // Free memory.
                        GC.Collect();
                        gcCounter = 0;
                    }
                }

                timer.Stop();

                if (!LockEvents)
                {
                    string timeString = timer.Elapsed.ToString(format);
                    if (CurrentProcess.HasErrors())
                    {
                        int count = CurrentProcess.CountErrors();
                        string s = "errors";
                        // Plural handling: "1 error" but "0 errors" or "3 errors".
                        if (count == 1)
                        {
                            s = "error";
                        }

                        // An aborted run reports only the elapsed time instead of the progress
                        // range.
                        if (!CurrentProcess.Aborted)
                        {
                            SetStatusWarning("Evaluated " + startStatus + " to " + CurrentProcess.GetCompletionStatusString() + " with " + CurrentProcess.CountErrors() + " " + s + " in " + timeString);
                        }
                        else
                        {
                            SetStatusWarning("Aborted evaluation at " + timeString);
                        }
                    }
                    else
                    {
                        SetStatusIdle("Evaluated " + startStatus + " to " + CurrentProcess.GetCompletionStatusString() + " in " + timeString);
                    }
                }

                // AfterEvaluation fires regardless of LockEvents.
                AfterEvaluation?.Invoke(this, new EvaluationEventArgs());
                GC.Collect();
            }
        }
        /// <summary>
        /// Saves the current process.
        /// </summary>
        /// <param name="filename">The filename to save the process to.</param>
        public void Save(string filename)
        {
            try
            {
                CurrentProcess.Save(filename);
                // The unsaved mark is cleared only after Save returns; on failure the message is
                // shown and Changed stays set.
                SetUnchanged();
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
                return;
            }
        }
        /// <summary>
        /// Closes the crurent process and creates a new process.
        /// </summary>
        public void ClearProcess()
        {
            // Clearing requires an idle panel and no evaluation. Evaluating is raised meanwhile as
            // a guard, as in DeleteSelectedNodes.
            if (!CurrentProcess.Evaluating && statusPanel == PanelStatus.Idle)
            {
                CurrentProcess.Evaluating = true;

                UnselectAll(true);

                foreach (Node n in SelectedNodes)
                {
                    DeleteNode(n);
                }

                // The lists are emptied, but the undo stacks and the Changed flag are left as they
                // are.
                CurrentProcess.Nodes.Clear();

                CurrentProcess.Notes.Clear();

                Refresh();
                CurrentProcess.Evaluating = false;

                GC.Collect();
            }
        }
        /// <summary>
        /// Loads a process into the control.
        /// </summary>
        /// <param name="filename">The filename of the process to load.</param>
        public void LoadProcess(string filename, bool showWarning)
        {
            try
            {
                // If loading throws, the message is shown and the current process stays in place,
                // because SetProcess is never reached.
                SetProcess(MiceProcess.Load(filename), showWarning);
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
                return;
            }
        }
        /// <summary>
        /// Sets the provided process to the control.
        /// </summary>
        /// <param name="process">The process to be set.</param>
        public void SetProcess(MiceProcess process, bool showWarning)
        {
            // The selection belongs to the old process and is cleared, with an event, before the
            // swap.
            UnselectAll(true);

            try
            {
                CurrentProcess = process;

                // Shifts the loaded content so it starts near the top-left of the canvas.
                AlignNewProcess();

                if (CurrentProcess.OlderVersion && showWarning && !CurrentProcess.LoadError)
                {
                    Dialog.Message("WARNING!", "This process was created in an older version of MICE, please verify that it works in the way you expect and then save it again.");
                }

                // Try to find any DICOM export nodes that has SDP enabled.
                if (showWarning)
                {
                    bool foundSDP = false;
                    List<string> hosts = new List<string>();
                    foreach (Node n in CurrentProcess.Nodes)
                    {
                        if (n.NodeType == Node.NodeTypes.Export && n.GetType() == typeof(NodeExportDICOM))
                        {
                            NodeExportDICOM exp = n as NodeExportDICOM;
                            if (exp.SDP)
                            {
                                foundSDP = true;
                                if (!hosts.Contains(exp.Host.Trim()))
                                {
                                    hosts.Add(exp.Host.Trim());
                                }
                            }
                        }
                    }

                    if (foundSDP)
                    {
                        string hostMessage = "This process contains one or more DICOM export nodes that will export DICOM data over the network. Make sure that the nodes are configured correctly so that the data is sent to the correct address.\n\nData is sent to the following hosts: ";
                        foreach (string s in hosts)
                        {
                            hostMessage += "'" + s + "', ";
                        }
                        // Removes the trailing ", " left by the loop; the list is not empty here,
                        // because foundSDP implies at least one host.
                        hostMessage = hostMessage.Remove(hostMessage.Length - 2);

                        Dialog.Message("WARNING!", hostMessage);
                    }
                }

                if (CurrentProcess.LoadError)
                {
                    Dialog.Message("ERROR!", "This older process contains nodes that was changed since you saved the process you are trying to load. Before you can evaluate the process you need to replace all nodes marked with a red background with the new nodes.");
                }

                // A loaded process is the new baseline: it counts as unchanged, both histories are
                // emptied and the current snapshot is taken from it.
                SetUnchanged();
                UndoStack.Clear();
                RedoStack.Clear();
                UndoLatest = CurrentProcess.GenerateXMLFast();
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
                return;
            }

        }

        /// <summary>
        /// Checks if the selected nodes form a valid sub process, if so a group node containing the process is added to the current process,
        /// but if the validation fails the list of errors is shown.
        /// </summary>
        public void GroupSelected()
        {
            // CheckGroupCreation returns validation messages; an empty list means the selection
            // can become a group.
            List<String> errors = MiceProcess.CheckGroupCreation(SelectedNodes);

            if (errors.Count == 0)
            {
                // The values are averages, not minimums. Nodes at X 100 and 300 give 200, and the
                // group node is placed there.
                int minX = 0, minY = 0;

                foreach (Node n in SelectedNodes)
                {
                    minX += n.BoundingBox.X;
                    minY += n.BoundingBox.Y;
                }

                minX = minX / SelectedNodes.Count;
                minY = minY / SelectedNodes.Count;

                // The nodes are cloned before DeleteSelectedNodes removes the originals, so the
                // group holds independent copies.
                List<Node> newNodes = MiceProcess.CloneWithConnections(SelectedNodes);
                foreach (Node n in newNodes)
                {
                    n.Invalidate(false);
                }
                // DeleteSelectedNodes requires an idle panel and removes the multi selection only
                // when no single node is selected.
                DeleteSelectedNodes();
                MiceProcess p = new MiceProcess();
                p.Nodes = newNodes;
                NodeGroup group = new NodeGroup();
                group.GroupProcess = p;
                // Offset moves by the negative of its argument, so this moves the group node to
                // the averaged position.
                group.Offset(-minX, -minY);

                CurrentProcess.Nodes.Add(group);
                SetChanged();
                Refresh();
            }
            else
            {
                string errorString = String.Empty;
                foreach (string s in errors)
                {
                    errorString += "● " + s + "\n";
                }
                Dialog.Message("Group creation failed!", errorString);
            }
        }

        private void AlignNewProcess()
        {
            if (CurrentProcess.Nodes.Count > 0)
            {
                // Items at or left of the current minimum X set minX; minY is only taken from
                // those same items.
                int minY = int.MaxValue, minX = int.MaxValue;
                foreach (Node n in CurrentProcess.Nodes)
                {
                    if (n.BoundingBox.Location.X <= minX)
                    {
                        minX = n.BoundingBox.Location.X;

                        if (n.BoundingBox.Location.Y < minY)
                        {
                            minY = n.BoundingBox.Location.Y;
                        }
                    }
                }

                foreach (Note n in CurrentProcess.Notes)
                {
                    if (n.BoundingBox.Location.X <= minX)
                    {
                        minX = n.BoundingBox.Location.X;

                        if (n.BoundingBox.Location.Y < minY)
                        {
                            minY = n.BoundingBox.Location.Y;
                        }
                    }
                }

                foreach (Node n in CurrentProcess.Nodes)
                {
                    // Moves everything so the leftmost item lands at X 10. With minX 250, each
                    // item moves left 240.
                    n.Offset(minX - 10, minY - 10);
                }

                foreach (Note n in CurrentProcess.Notes)
                {
                    n.Offset(minX - 10, minY - 10);
                }
            }
        }

        /// <summary>
        /// Aborts the evaluation.
        /// </summary>
        public void AbortEvaluation()
        {
            if (CurrentProcess.Evaluating)
            {
                // Only sets the flag; the process stops on its own and Evaluating clears later.
                CurrentProcess.Aborting = true;
            }
        }
        /// <summary>
        /// Wait for the abort.
        /// </summary>
        public void WaitAbort()
        {
            // Blocks while an abort is in progress, pumping messages so the UI keeps repainting.
            while (CurrentProcess.Evaluating && CurrentProcess.Aborting)
            {
                 System.Threading.Thread.Sleep(10);
                System.Windows.Forms.Application.DoEvents();
            }
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            // Any key release clears all modifier flags, not just the key that was let go.
            AddToSelection = false;
            QuickCopy = false;
            QuickCopyAttached = false;
            base.OnKeyUp(e);
        }
        protected override void OnKeyDown(KeyEventArgs e)
        {
            // Delete goes through DeleteSelectedNodes, which ignores the key while evaluating or
            // during a drag.
            if (e.KeyCode == Keys.Delete)
            {
                DeleteSelectedNodes();
                return;
            }

            if (e.KeyCode == Keys.Space)
            {
                if (!CurrentProcess.Evaluating)
                {
                    // Ctrl+Space evaluates with MemoryEfficientEvaluation, which is turned off
                    // again after Evaluate returns.
                    if (e.Control)
                    {
                        CurrentProcess.MemoryEfficientEvaluation = true;
                        Evaluate();
                        CurrentProcess.MemoryEfficientEvaluation = false;
                    }
                    else
                    {
                        CurrentProcess.MemoryEfficientEvaluation = false;
                        Evaluate();
                    }
                }
                else
                {
                    // Pressing Space during a run asks before requesting an abort.
                    if (Dialog.Ask("Abort", "Are you sure you want to abort this evaluation?"))
                    {
                        CurrentProcess.Aborting = true;
                    }
                }
                return;
            }

            // Ctrl shortcuts return early, so they never set the QuickCopy flags below.
            if (e.Control)
            {
                if (e.KeyCode == Keys.K)
                {
                    ClearData();
                    return;
                }
                if (e.KeyCode == Keys.A)
                {
                    SelectAll();
                    return;
                }

                if (e.KeyCode == Keys.C)
                {
                    CopySelection();
                    return;
                }

                if (e.KeyCode == Keys.Z)
                {
                    Undo();
                    return;
                }

                if (e.KeyCode == Keys.Y)
                {
                    Redo();
                    return;
                }

                if (e.KeyCode == Keys.V)
                {
                    PasteNodes();
                    return;
                }

                if (e.KeyCode == Keys.G)
                {
                    GroupSelected();
                    return;
                }

                if (e.KeyCode == Keys.S)
                {
                    RequestSave?.Invoke(this, new ChangeEventArgs());
                    return;
                }
            }

            // Shift turns on additive selection until the next key release.
            if (e.Shift && AddToSelection == false)
            {
                AddToSelection = true;
            }

            // Holding the Ctrl key alone reaches here with e.Control true, arming QuickCopy;
            // adding Alt also arms the attached variant.
            if (e.Alt && e.Control)
            {
                QuickCopyAttached = true;
            }
            else
            {
                QuickCopyAttached = false;
            }

            if (e.Control)
            {
                QuickCopy = true;
            }
            else
            {
                QuickCopy = false;
            }
            
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Selects all nodes in the process.
        /// </summary>
        public void SelectAll()
        {
            // Two or more nodes fill SelectedNodes and each is flagged selected; a lone node
            // becomes SelectedNode, following the single-selection convention.
            if (CurrentProcess.Nodes.Count > 1)
            {
                SelectedNode = null;
                SelectedNodes.Clear();

                foreach (Node n in CurrentProcess.Nodes)
                {
                    n.IsSelected = true;
                    SelectedNodes.Add(n);
                }
            }
            else if (CurrentProcess.Nodes.Count == 1)
            {
                SelectedNode = null;
                SelectedNodes.Clear();
                CurrentProcess.Nodes[0].IsSelected = true;
                SelectedNode = CurrentProcess.Nodes[0];
            }

            // The event fires even for an empty process, where nothing was selected.
            if (!LockEvents && SelectionChanged != null)
            {
                SelectionChanged(this, new SelectionEventArgs());
            }

            Refresh();
        }
        #endregion

        private void PanelKeyUp(object sender, KeyEventArgs e)
        {

        }

       
        #region Misc functions

        internal void BringSelectedNoteToFront()
        {
            if (SelectedNote != null)
            {
                // Notes are painted in list order and hit-tested from the end, so moving one to
                // the end puts it on top for both.
                CurrentProcess.Notes.Remove(SelectedNote);
                CurrentProcess.Notes.Add(SelectedNote);
                SetChanged();
                Refresh();
            }
        }

        internal void SendSelectedNoteToBack()
        {
            if (SelectedNote != null)
            {
                // Inserting at the start paints it beneath the others and gives it last priority
                // for hit tests.
                CurrentProcess.Notes.Remove(SelectedNote);
                CurrentProcess.Notes.Insert(0, SelectedNote);
                SetChanged();
                Refresh();
            }
        }
        #endregion

        /// <summary>
        /// Clears the process data without changing the changed status or undo states.
        /// </summary>
        internal void ClearData()
        {
            // Evaluated data is cleared only when idle; the Changed flag and the undo history are
            // left as they are.
            if (!CurrentProcess.Evaluating)
            {
                CurrentProcess.ClearData();
                SetStatusMessage("Cleared all evaluated data.");
            }
        }

        protected override void Dispose(bool disposing)
        {
            // The pen and grid are disposed whatever the disposing argument is, before the
            // designer components.
            viewportBorderPen.Dispose();
            grid.Dispose();

            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer setup; its Size assignment fires OnSizeChanged before Initialize runs.
        /// </summary>
        private void InitializeComponent()
        {
            this.SuspendLayout();
            // 
            // MiceProcessControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Name = "MiceProcessControl";
            this.Size = new System.Drawing.Size(339, 241);
            this.ResumeLayout(false);

        }
    }
}
