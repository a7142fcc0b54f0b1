/*
 * Hosts one VTK render window inside a DevExpress user control and connects its buttons, slice
 * slider, mouse and keyboard to a MiceRenderer. Items arrive by drag and drop or through
 * SetItems/AddItems, are handed to MiceRenderer, and the slice slider, orientation buttons and
 * selection state are then brought in line with the renderer. In 2D views a
 * vtkInteractorStyleImage drives slicing, the voxel readout and painting (brush, erase, region
 * grow) into the item selected on the owning VisualizationControl; 3D views switch to a trackball
 * style. The public events let the owner keep several windows in step: camera, orientation and
 * paint renders are echoed only while the window is Locked, and the LockEvents and eventLock flags
 * stop changes that are being applied from raising those echoes again. The layout methods place
 * the control inside its parent from fractional viewport rectangles.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Text;
using System.Windows.Forms;
using Mice.Utility;
using Kitware.VTK;
using Mice.Visualization;
using Mice.Utility.Painting;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;
using Mice.Controls.Visualization;
using Mice.Utility.UI;
using System.Threading;
using DevExpress.XtraBars;
using Mice.Forms;
using Mice.Nodes;
using System.Reflection.Emit;
using Mice.Types;
using DevExpress.XtraTreeList.Nodes;
using System.Diagnostics.Eventing.Reader;
using Brushes = System.Drawing.Brushes;
using DevExpress.Utils;
using Mice.LinearAlgebra;
using DevExpress.BonusSkins;
using DevExpress.Skins;
using System.Drawing.Drawing2D;

namespace Mice.Controls
{
    internal partial class VisualizationWindow : XtraUserControl
    {
        /// <summary>
        /// Signature shared by every event below; the window passes itself as sender and
        /// EventArgs.Empty or null as the argument.
        /// </summary>
        public delegate void ChangedEventHandler(object sender, EventArgs e);

        /// <summary>
        /// RequestFullScreen and RequestMinimizeScreen come from the full screen toggle;
        /// ItemsChanged after any item set, add or clear; OrientationChanged and RenderEvt only
        /// while the window is Locked.
        /// </summary>
        public event ChangedEventHandler RequestFullScreen;
        public event ChangedEventHandler RequestMinimizeScreen;
        public event ChangedEventHandler GotSelection;
        public event ChangedEventHandler ItemsChanged;
        public event ChangedEventHandler OrientationChanged;
        public event ChangedEventHandler BrushSizeUpEvt;
        public event ChangedEventHandler BrushSizeDownEvt;
        public event ChangedEventHandler RenderEvt;
        /// <summary>
        /// Chooses what a left drag does in 2D views; None turns off painting and leaves the mouse
        /// to the voxel readout.
        /// </summary>
        public VisualizationPaintMode PaintMode { get; set; }
        public bool IsFullScreen { get; set; }
        /// <summary>
        /// Gap in pixels between the drop overlays and the render panel edge, used by
        /// OnSizeChanged; set to 10 in the constructor.
        /// </summary>
        public int ButtonMargin { get; set; }
        /// <summary>
        /// Mirrors whether MiceRenderer is in the XYZ view mode; UpdateInteractorButtons sets it
        /// and the slice and full screen code read it.
        /// </summary>
        public bool Is3d { get; set; }

        private bool selected = false;

        /// <summary>
        /// Selecting turns the render panel border area blue and raises GotSelection; deselecting
        /// restores the dark grey. Only a change of state acts, so setting the same value twice
        /// does nothing and GotSelection fires once per selection.
        /// </summary>
        public bool Selected
        {
            get
            {
                return selected;
            }
            set
            {
                if (value && !selected)
                {
                    renderPanel.Appearance.BackColor = Color.FromArgb(28, 151, 234);
                    selected = true;
                    GotSelection?.Invoke(this, EventArgs.Empty);
                }
                else if (!value && selected)
                {
                    renderPanel.Appearance.BackColor = Color.FromArgb(64, 64, 64);
                    selected = false;
                }
            }
        }

        /// <summary>
        /// Paint modes read by PaintIt; Spline has no branch there, so in that mode a left drag
        /// writes nothing.
        /// </summary>
        public enum VisualizationPaintMode : int
        {
            None = 0,
            Brush,
            Erase,
            Spline,
            RegionGrow
        }

        public enum VisualizationPaintBrush : int
        {
            Circular = 0,
        }

        /// <summary>
        /// The VTK objects below are created once in the constructor and SetupStyles and live as
        /// long as the window.
        /// </summary>
        private RenderWindowControl WindowControl;
        private vtkRenderWindow RenderWindow;
        private vtkRenderer Renderer;
        /// <summary>
        /// Public so owners can reach slices, camera and blend mode directly; the constructor wraps
        /// the renderer it adds to RenderWindow in it.
        /// </summary>
        public MiceRenderer MiceRenderer;
        private vtkRenderWindowInteractor Interactor;
        private vtkInteractorStyleImage Style2D;
        private vtkInteractorStyleSwitch Style3D;

        /// <summary>
        /// Each list acts as a radio group: the CheckedChanged handlers keep one checked item, and
        /// the matching flag guards against the handler re-entering while it unchecks the others.
        /// </summary>
        private List<BarCheckItem> ViewButtons;
        private List<BarCheckItem> BlendButtons;
        private bool viewButtonUpdate = false;
        private bool blendButtonUpdate = false;

        /// <summary>
        /// Fractions of the parent's size as start x, start y, end x, end y, with y measured from
        /// the parent's top edge; UpdateViewport turns them into pixel bounds.
        /// </summary>
        private double[] currentViewport;

        /// <summary>
        /// Time of the last left press, compared in LeftButtonPress to detect a double click.
        /// </summary>
        private DateTime lastClick;

        /// <summary>
        /// Brush radius in world units; SetCircularBrush turns it into voxel offsets stored in
        /// BrushPoints.
        /// </summary>
        public double BrushSize { get; set; }
        /// <summary>
        /// Voxel offsets from the picked voxel that the brush covers, rebuilt by SetCircularBrush
        /// whenever the radius or the view plane changes.
        /// </summary>
        private List<int[]> BrushPoints;
        /// <summary>
        /// True while the left Alt key is held; brush strokes then erase and the mouse wheel
        /// resizes the brush instead of changing slice.
        /// </summary>
        private bool QuickErase;
        /// <summary>
        /// Set only for the duration of a left press so region growing runs once per click and
        /// never while dragging.
        /// </summary>
        private bool regionGrowPending = false;

        private Color buttonSelectedBorder = Color.FromArgb(51, 153, 255);
        private Color buttonSelectedBackground = Color.FromArgb(38, 115, 192);
        private Color buttonBorder = Color.FromArgb(70, 70, 70);
        private Color buttonBackground = Color.FromArgb(38, 38, 38);

        /// <summary>
        /// Which drop overlay the cursor is over during a drag; OnDragDrop reads them to choose
        /// between replacing and adding items.
        /// </summary>
        private bool replace = false;
        private bool fuse = false;

        /// <summary>
        /// Raised by SliceStep while it moves the slice; PaintIt skips RenderEvt while it is set.
        /// </summary>
        bool eventLock = false;

        private VisualizationControl visualizationControl;

        /// <summary>
        /// Drives the highlight of both REPLACE and ADD, since an empty window shows ADD and maps
        /// it onto the replace path.
        /// </summary>
        private bool Replace
        {
            get
            {
                return replace;
            }
            set
            {
                if (value)
                {
                    replaceButton.BackColor = buttonSelectedBackground;
                    replaceButton.Appearance.BorderColor = buttonSelectedBorder;
                    addButton.BackColor = buttonSelectedBackground;
                    addButton.Appearance.BorderColor = buttonSelectedBorder;
                }
                else
                {
                    replaceButton.BackColor = buttonBackground;
                    replaceButton.Appearance.BorderColor = buttonBorder;
                    addButton.BackColor = buttonBackground;
                    addButton.Appearance.BorderColor = buttonBorder;
                }
                replace = value;
            }
        }

        private bool Fuse
        {
            get
            {
                return fuse;
            }
            set
            {
                if (value)
                {
                    fuseButton.BackColor = buttonSelectedBackground;
                    fuseButton.Appearance.BorderColor = buttonSelectedBorder;
                }
                else
                {
                    fuseButton.BackColor = buttonBackground;
                    fuseButton.Appearance.BorderColor = buttonBorder;
                }
                fuse = value;
            }
        }

        /// <summary>
        /// Lock state is the lock button's check state itself, so setting it raises the button's
        /// CheckedChanged and runs LockButton_CheckedChanged.
        /// </summary>
        public bool Locked
        {
            get
            {
                return lockButton.Checked;
            }
            set
            {
                lockButton.Checked = value;
            }
        }

        /// <summary>
        /// Builds the designer controls, embeds a VTK RenderWindowControl filling the render panel,
        /// then replaces the window's default renderer with a new OpenGL renderer owned by
        /// MiceRenderer. The order matters: RenderWindow is read only after CreateControl,
        /// SetupButtons needs MiceRenderer, and SetupStyles needs Renderer.
        /// </summary>
        public VisualizationWindow(VisualizationControl control, string title)
        {
            currentViewport = new double[4];
            InitializeComponent();

            // Hookup the RenderWindowControl
            WindowControl = new RenderWindowControl();
            WindowControl.Dock = DockStyle.Fill;
            WindowControl.BorderStyle = BorderStyle.None;
            renderPanel.Controls.Add(WindowControl);

            //Internals
            ButtonMargin = 10;
            lastClick = DateTime.Now;
            visualizationControl = control;

            // Ends
            base.CreateControl();

            RenderWindow = WindowControl.RenderWindow;

            // After the default renderer is removed the new one is the first in the collection,
            // which is why Renderer is looked up again with GetFirstRenderer below.
            RenderWindow.RemoveRenderer(RenderWindow.GetRenderers().GetFirstRenderer());
            RenderWindow.SetLineSmoothing(1);
            RenderWindow.SetMultiSamples(0);
            RenderWindow.SetAlphaBitPlanes(1);

            vtkOpenGLRenderer ren = vtkOpenGLRenderer.New();
            RenderWindow.AddRenderer(ren);

            MiceRenderer = new MiceRenderer(ren, title);
            Renderer = WindowControl.RenderWindow.GetRenderers().GetFirstRenderer();
            RenderWindow = WindowControl.RenderWindow;

            SetupButtons();
            SetupStyles();

            // Subscribed last, after SetupButtons, so the lock handler only reacts to changes made
            // once the window is built.
            lockButton.CheckedChanged += LockButton_CheckedChanged;
        }

        /// <summary>
        /// Unsubscribes before subscribing so repeated toggles never attach the camera handler
        /// twice; while locked, every camera modification is forwarded as CameraModifiedEvt.
        /// </summary>
        private void LockButton_CheckedChanged(object sender, EventArgs e)
        {
            MiceRenderer.Camera.ModifiedEvt -= RenderCameraModifiedEvt;
            if (lockButton.Checked)
                MiceRenderer.Camera.ModifiedEvt += RenderCameraModifiedEvt;
        }

        /// <summary>
        /// While true, camera changes and view-button changes are not echoed to other windows;
        /// SetCameraPosition and SetViewMode set it around changes they apply.
        /// </summary>
        public bool LockEvents { get; set; } = false;

        public event ChangedEventHandler CameraModifiedEvt;

        private void RenderCameraModifiedEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            if(!LockEvents)
                CameraModifiedEvt?.Invoke(this, null);
        }

        /// <summary>
        /// Tags each orientation and blend menu item with the enum value it stands for, so the
        /// checked-changed handlers can read the mode straight from the sender. Axial and Composite
        /// are checked before the handlers are attached, so those initial checks do not reach the
        /// renderer through the handlers; the renderer is set to the same values explicitly at the
        /// end.
        /// </summary>
        private void SetupButtons()
        {
            corButton.Tag = MiceRenderer.ViewportViewMode.COR;
            axButton.Tag = MiceRenderer.ViewportViewMode.AX;
            sagButton.Tag = MiceRenderer.ViewportViewMode.SAG;
            volButton.Tag = MiceRenderer.ViewportViewMode.XYZ;

            ViewButtons = new List<BarCheckItem>();
            ViewButtons.Add(sagButton);
            ViewButtons.Add(axButton);
            ViewButtons.Add(corButton);
            ViewButtons.Add(volButton);

            axButton.Checked = true;

            foreach (BarCheckItem b in ViewButtons)
            {
                b.CheckedChanged += ViewButtonCheckedChanged;
            }

            // Subscribe to the true slice click
            trueSliceButton.CheckedChanged += TrueSliceButtonCheckedChanged;

            cButton.Tag = MiceRenderer.BlendMode.Composite;
            aButton.Tag = MiceRenderer.BlendMode.Additive;
            miButton.Tag = MiceRenderer.BlendMode.MinimumIntensity;
            maButton.Tag = MiceRenderer.BlendMode.MaximumIntensity;

            BlendButtons = new List<BarCheckItem>();
            BlendButtons.Add(cButton);
            BlendButtons.Add(aButton);
            BlendButtons.Add(miButton);
            BlendButtons.Add(maButton);

            cButton.Checked = true;

            foreach (BarCheckItem b in BlendButtons)
            {
                b.CheckedChanged += BlendButtonCheckedChanged;
            }

            MiceRenderer.ViewMode = MiceRenderer.ViewportViewMode.AX;
            UpdateViewOrientationButton();
            MiceRenderer.SetBlendMode(MiceRenderer.BlendMode.Composite);
        }

        /// <summary>
        /// Marks Up and Down as input keys so they reach this control's key handling instead of
        /// moving focus to another control.
        /// </summary>
        protected override bool IsInputKey(Keys keyData)
        {
            if (keyData == Keys.Up || keyData == Keys.Down)
                return true;

            return base.IsInputKey(keyData);
        }

        /// <summary>
        /// Applies a camera from elsewhere to this window's camera. Drawing is switched off while
        /// the four camera values change so no half-updated view is drawn, and LockEvents keeps
        /// those changes from being sent back out as CameraModifiedEvt; the single Render happens
        /// after both are restored.
        /// </summary>
        public void SetCameraPosition(vtkCamera camera, double[] focalPoint, double[] position, double[] viewUp, double scale)
        {
            LockEvents = true;
            Renderer.DrawOff();
            MiceRenderer.Camera.SetPosition(position[0], position[1], position[2]);
            MiceRenderer.Camera.SetFocalPoint(focalPoint[0], focalPoint[1], focalPoint[2]);
            MiceRenderer.Camera.SetParallelScale(scale);
            MiceRenderer.Camera.SetViewUp(viewUp[0], viewUp[1], viewUp[2]);
            Renderer.ResetCameraClippingRange();
            Renderer.DrawOn();
            LockEvents = false;
            Render();
        }

        /// <summary>
        /// Grabs the render window's current contents through vtkWindowToImageFilter and converts
        /// the resulting image data to a bitmap; used by CopyImage.
        /// </summary>
        public Bitmap GetBitmapCurrentFrame()
        {
            vtkWindowToImageFilter windowToImage = vtkWindowToImageFilter.New();
            windowToImage.SetInput(RenderWindow);
            windowToImage.Update();
            Bitmap image = BitmapHelper.FromVtkImageData((vtkImageData)windowToImage.GetOutputDataObject(0));
            return image;
        }

        /// <summary>
        /// Only acts while the button is enabled, which UpdateInteractorButtons allows for oblique
        /// geometry in 2D views. Reassigning ViewMode to itself makes MiceRenderer rebuild the view
        /// with the new reslice setting, after which the slice range is refreshed.
        /// </summary>
        private void TrueSliceButtonCheckedChanged(object sender, EventArgs e)
        {
            if (trueSliceButton.Enabled)
            {
                MiceRenderer.Reslice = trueSliceButton.Checked;
                MiceRenderer.ViewMode = MiceRenderer.ViewMode; // Force update
                UpdateSliceControl();
                Render();
            }
        }

        protected override void OnKeyPress(KeyPressEventArgs e)
        {
            base.OnKeyPress(e);
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
        }

        /// <summary>
        /// Every drag entering the window resets both drop flags and shows either the two
        /// REPLACE/FUSE overlays, when items are already shown, or the single ADD overlay on an
        /// empty window.
        /// </summary>
        protected override void OnDragEnter(DragEventArgs drgevent)
        {
            this.Fuse = false;
            this.Replace = false;

            if (MiceRenderer.HasItems)
            {
                replaceButton.Visible = true;
                fuseButton.Visible = true;
            }
            else
            {
                addButton.Visible = true;
            }
        }

        /// <summary>
        /// Accepts only tree-list nodes whose Tag is exactly a VisualizationItem, RenderItem or
        /// image-producing DB node; the type check uses GetType, so subclasses are rejected. The
        /// cursor position is hit-tested against the overlays in render-panel coordinates to set
        /// Replace and Fuse; on an empty window ADD maps to Replace and Fuse is always false.
        /// </summary>
        protected override void OnDragOver(DragEventArgs drgevent)
        {
            TreeListNode node = (TreeListNode)drgevent.Data.GetData(typeof(TreeListNode));

            if (node != null && node.Tag != null)
            {
                if (node.Tag.GetType() == typeof(VisualizationItem) || node.Tag.GetType() == typeof(RenderItem) || IsValidDBNode(node.Tag))
                {
                    if (MiceRenderer.HasItems)
                    {
                        Point temp = renderPanel.PointToClient(new Point(drgevent.X, drgevent.Y));
                        Replace = replaceButton.Bounds.Contains(temp);
                        Fuse = fuseButton.Bounds.Contains(temp);
                        drgevent.Effect = DragDropEffects.Move;
                    }
                    else if (!MiceRenderer.HasItems)
                    {
                        Point temp = renderPanel.PointToClient(new Point(drgevent.X, drgevent.Y));
                        Replace = addButton.Bounds.Contains(temp);
                        Fuse = false;
                        drgevent.Effect = DragDropEffects.Move;
                    }
                }
                else
                {
                    drgevent.Effect = DragDropEffects.None;
                }
            }
            else
            {
                drgevent.Effect = DragDropEffects.None;
            }
        }

        /// <summary>
        /// A DB node qualifies only when it is exactly NodeReadDicomDB and has an output named
        /// "Image".
        /// </summary>
        private bool IsValidDBNode(object obj)
        {
            if (obj.GetType() == typeof(NodeReadDicomDB) && (obj as NodeReadDicomDB).Outputs.ContainsKey("Image"))
            { 
                return true; 
            }

            return false;
        }

        /// <summary>
        /// Hides the overlays first, then acts on the Replace or Fuse flag left by the last
        /// drag-over; a drop outside both overlays leaves both false and does nothing. Replace
        /// clears the window before setting items at layer 0, Fuse adds on top of what is shown.
        /// Any exception is reported in a dialog instead of propagating out of the drop.
        /// </summary>
        protected override void OnDragDrop(DragEventArgs drgevent)
        {
            try
            {
                replaceButton.Visible = false;
                fuseButton.Visible = false;
                addButton.Visible = false;

                TreeListNode node = (TreeListNode)drgevent.Data.GetData(typeof(TreeListNode));

                if (node != null && node.Tag != null)
                {
                    if (node.Tag.GetType() == typeof(VisualizationItem))
                    {
                        if (Replace)
                        {
                            ClearItems();
                            SetItem(node.Tag as VisualizationItem, 0);
                        }
                        else if (Fuse)
                        {
                            AddItem(node.Tag as VisualizationItem);
                        }
                    }
                    else if (node.Tag.GetType() == typeof(RenderItem))
                    {
                        List<VisualizationItem> vItems = (node.Tag as RenderItem).GetItems();
                        if (Replace)
                        {
                            ClearItems();
                            SetItems(vItems, 0);
                        }
                        else if (Fuse)
                        {
                            AddItems(vItems);
                        }
                    }
                    else if (IsValidDBNode(node.Tag))
                    {
                        // A clone is evaluated so the tree's node is left untouched, with the two
                        // series ID strings cleared before evaluation.
                        NodeReadDicomDB db = (NodeReadDicomDB)(node.Tag as NodeReadDicomDB).Clone();
                        db.StructSeriesIDs = "";
                        db.RegSeriesIDs = "";
                        // Copied before evaluation because the wait loop below pumps UI messages,
                        // which can run code that changes the Replace and Fuse properties.
                        bool replace = Replace;
                        bool fuse = Fuse;

                        db.Evaluate();

                        // Blocks the drop handler until evaluation leaves the Running state,
                        // polling every 100 ms and processing messages so the UI keeps painting;
                        // nothing is added unless the Image output is ready afterwards.
                        while(db.Status == Node.NodeStatus.Running)
                        {
                            Thread.Sleep(100);
                            Application.DoEvents();
                        }

                        if (db.Outputs["Image"].IsReady)
                        {
                            List<VisualizationItem> vItems = VisualizationItem.GetItems(db.Outputs["Image"].GetValue<Image4D>());
                            if (replace)
                            {
                                ClearItems();
                                SetItems(vItems, 0);
                            }
                            else if (fuse)
                            {
                                AddItems(vItems);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Dialog.Message("Error", ex.Message);
            }
        }

        private void AddItem(VisualizationItem visualizationItem)
        {
            AddItems(new List<VisualizationItem>() { visualizationItem });
        }

        protected override void OnDragLeave(EventArgs e)
        {
            replaceButton.Visible = false;
            fuseButton.Visible = false;
            addButton.Visible = false;
        }

        /// <summary>
        /// Hands the items to MiceRenderer at the given layer, refreshes the slice range, raises
        /// ItemsChanged, then applies the first item's default orientation and slice. The list must
        /// hold at least one item because items[0] is read; the window then selects itself and
        /// renders.
        /// </summary>
        public void SetItems(List<VisualizationItem> items, int layer)
        {
            MiceRenderer.SetItems(items, layer);
            UpdateSliceControl();
            ItemsChanged?.Invoke(this, EventArgs.Empty);
            SetupVisualization(items[0].DefaultVisualizationSettings);

            Selected = true;
            Render();
        }

        public void SetItem(VisualizationItem item, int layer)
        {
            SetItems(new List<VisualizationItem>() { item }, layer);
        }

        /// <summary>
        /// Same sequence as SetItems but adds to the items already shown; it renders before the
        /// default settings are applied, and the orientation change those settings may cause
        /// renders again through the view-button handler.
        /// </summary>
        public void AddItems(List<VisualizationItem> items)
        {
            MiceRenderer.AddItems(items);
            UpdateSliceControl();
            Render();
            ItemsChanged?.Invoke(this, EventArgs.Empty);
            SetupVisualization(items[0].DefaultVisualizationSettings);

            Selected = true;
        }

        /// <summary>
        /// Checking an orientation item here runs ViewButtonCheckedChanged, which switches the
        /// renderer. Slice is taken as 1-based: a stored 12 puts the slider on 11, and 0 or less
        /// leaves the slider where it is.
        /// </summary>
        public void SetupVisualization(VisualizationSettings settings)
        {
            if (settings is null) { return; }

            switch (settings.Orientation)
            {
                case MiceRenderer.ViewportViewMode.AX:
                    axButton.Checked = true;
                    break;
                case MiceRenderer.ViewportViewMode.COR:
                    corButton.Checked = true;
                    break;
                case MiceRenderer.ViewportViewMode.SAG:
                    sagButton.Checked = true;
                    break;
                case MiceRenderer.ViewportViewMode.XYZ:
                    volButton.Checked = true;
                    break;
                default:
                    break;
            }

            if (settings.Slice > 0)
            {
                sliceControl.Value = settings.Slice - 1;
            }
        }
        /// <summary>
        /// Radio behaviour for the blend items: setting Checked on the others re-enters this
        /// handler, which the blendButtonUpdate flag turns into a no-op. The sender is always
        /// re-checked, so clicking the already checked item keeps exactly one checked, and the
        /// renderer gets that item's tagged blend mode.
        /// </summary>
        private void BlendButtonCheckedChanged(object sender, EventArgs e)
        {
            if (!blendButtonUpdate)
            {
                blendButtonUpdate = true;
                BarCheckItem cb = (BarCheckItem)sender;

                foreach (BarCheckItem b in BlendButtons)
                {
                    if (cb != b)
                    {
                        b.Checked = false;
                    }
                    else
                    {
                        b.Checked = true;
                        MiceRenderer.SetBlendMode((MiceRenderer.BlendMode)b.Tag);
                        Render();
                    }
                }

                blendButtonUpdate = false;
            }
        }

        /// <summary>
        /// Switches orientation from code without going through the view-button handler:
        /// viewButtonUpdate makes the CheckedChanged calls caused by the loop return at once, so no
        /// OrientationChanged is raised. The brush footprint is rebuilt when painting because the
        /// data plane follows the view mode.
        /// </summary>
        public void SetViewMode(MiceRenderer.ViewportViewMode mode)
        {
            LockEvents = true;
            viewButtonUpdate = true;

            foreach (BarCheckItem b in ViewButtons)
            {
                b.Checked = (MiceRenderer.ViewportViewMode)b.Tag == mode;
            }

            MiceRenderer.ViewMode = mode;
            UpdateViewOrientationButton();
            UpdateInteractorButtons();

            if (PaintMode != VisualizationPaintMode.None)
            {
                SetCircularBrush(visualizationControl.SelectedItem, BrushSize);
            }

            LockEvents = false;
            viewButtonUpdate = false;
        }

        /// <summary>
        /// Brings interactor and toolbar state in line with the renderer's view mode: 2D modes use
        /// the image style and allow reslice only for oblique geometry of the first item, XYZ uses
        /// the 3D style with reslice disabled. Is3d is set before UpdateSliceControl, which reads
        /// it.
        /// </summary>
        private void UpdateInteractorButtons()
        {
            UpdateViewOrientationButton();

            if (MiceRenderer.ViewMode != MiceRenderer.ViewportViewMode.XYZ)
            {
                Is3d = false;
                if (MiceRenderer.GetFirstItem() != null && MiceRenderer.GetFirstItem().Item != null)
                {
                    trueSliceButton.Enabled = MiceRenderer.GetFirstItem().Item.Geometry.IsOblique;
                }
                UpdateSliceControl();
                Interactor.SetInteractorStyle(Style2D);
            }
            else
            {
                Is3d = true;
                trueSliceButton.Enabled = false;
                UpdateSliceControl();
                Interactor.SetInteractorStyle(Style3D);
            }
            Render();
        }

        /// <summary>
        /// Radio behaviour for the orientation items, guarded by viewButtonUpdate in the same way
        /// as the blend items. OrientationChanged is raised only while Locked and not during
        /// LockEvents, so windows updated from it do not echo back.
        /// </summary>
        private void ViewButtonCheckedChanged(object sender, EventArgs e)
        {
            if (!viewButtonUpdate)
            {
                viewButtonUpdate = true;
                BarCheckItem cb = (BarCheckItem)sender;

                foreach (BarCheckItem b in ViewButtons)
                {
                    if (cb != b)
                    {
                        b.Checked = false;
                    }
                    else
                    {
                        b.Checked = true;
                        MiceRenderer.ViewMode = (MiceRenderer.ViewportViewMode)b.Tag;
                        if (!LockEvents && Locked)
                            OrientationChanged?.Invoke(this, null);
                        UpdateInteractorButtons();
                    }
                }

                // The brush offsets depend on the data plane, so they are rebuilt whenever
                // orientation changes during painting.
                if (PaintMode != VisualizationPaintMode.None)
                {
                    SetCircularBrush(visualizationControl.SelectedItem, BrushSize);
                }

                viewButtonUpdate = false;
            }
        }


        /// <summary>
        /// Shows the current view mode as the two-letter text of the orientation drop-down.
        /// </summary>
        private void UpdateViewOrientationButton()
        {
            switch (MiceRenderer.ViewMode)
            {
                case MiceRenderer.ViewportViewMode.AX:
                    viewOrientationDropDownButton.Text = "AX";
                    break;
                case MiceRenderer.ViewportViewMode.COR:
                    viewOrientationDropDownButton.Text = "CO";
                    break;
                case MiceRenderer.ViewportViewMode.SAG:
                    viewOrientationDropDownButton.Text = "SA";
                    break;
                case MiceRenderer.ViewportViewMode.XYZ:
                    viewOrientationDropDownButton.Text = "3D";
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Enables the slider only for a 2D view with a first item holding data and a non-zero
        /// MaxSlice; otherwise it is disabled. The thickness, range and position are changed
        /// between BeginUpdate and EndUpdate so they apply as one update.
        /// </summary>
        private void UpdateSliceControl()
        {
            RenderItem sV = MiceRenderer.GetFirstItem();
            if (sV != null && sV.Item != null && !Is3d)
            {
                if (MiceRenderer.MaxSlice != 0)
                {
                    sliceControl.BeginUpdate();
                    sliceControl.Thickness = 0;
                    sliceControl.MaxValue = MiceRenderer.MaxSlice;
                    sliceControl.Value = MiceRenderer.CurrentSlice;
                    sliceControl.EndUpdate();
                    sliceControl.Enabled = true;
                }
                else
                {
                    sliceControl.Enabled = false;
                }
            }
            else
            {
                sliceControl.Enabled = false;
            }
        }

        internal void UpdateData(VisualizationItem vi)
        {
            MiceRenderer.UpdateData(vi);
        }

        public void SetSplineBrush(RenderItem item)
        {
        }

        public void ClearSliceControl()
        {
            sliceControl.Enabled = false;
        }

        /// <summary>
        /// Turns a world-space radius into voxel offsets on the current data plane. The radius is
        /// divided by the voxel size on each in-plane axis and truncated, and every offset inside
        /// the resulting ellipse is kept. Example on the XY plane: radius 5 with voxel sizes 1 and
        /// 2 gives dx 5 and dy 2, so (3, 1) is kept since 9/25 + 1/4 = 0.61.
        /// </summary>
        public void SetCircularBrush(RenderItem item, double radius)
        {
            BrushSize = radius;

            BrushPoints = new List<int[]>();

            // XY and XZ have their own branches; any other plane is treated as YZ.
            if (MiceRenderer.DataPlane == Image4D.ImagePlane.XY)
            {
                int dx = (int)(radius / item.Item.Geometry.VoxelSizeX);
                int dy = (int)(radius / item.Item.Geometry.VoxelSizeY);

                double b = dy * dy;
                double a = dx * dx;

                for (int x = -dx; x <= dx; x++)
                {
                    for (int y = -dy; y <= dy; y++)
                    {
                        // If either half-axis truncates to 0 its squared value is 0, the division
                        // gives NaN for that term, and the test fails for every offset, leaving
                        // the list empty.
                        if ((x * x) / a + (y * y) / b <= 1.0)
                        {
                            BrushPoints.Add(new int[] { x, y, 0 });
                        }
                    }
                }
            }
            else if (MiceRenderer.DataPlane == Image4D.ImagePlane.XZ)
            {
                int dx = (int)(radius / item.Item.Geometry.VoxelSizeX);
                int dz = (int)(radius / item.Item.Geometry.VoxelSizeZ);

                double b = dz * dz;
                double a = dx * dx;

                for (int x = -dx; x <= dx; x++)
                {
                    for (int z = -dz; z <= dz; z++)
                    {
                        if ((x * x) / a + (z * z) / b <= 1.0)
                        {
                            BrushPoints.Add(new int[] { x, 0, z });
                        }
                    }
                }
            }
            else
            {
                int dy = (int)(radius / item.Item.Geometry.VoxelSizeY);
                int dz = (int)(radius / item.Item.Geometry.VoxelSizeZ);

                double b = dz * dz;
                double a = dy * dy;

                for (int y = -dy; y <= dy; y++)
                {
                    for (int z = -dz; z <= dz; z++)
                    {
                        if ((y * y) / a + (z * z) / b <= 1.0)
                        {
                            BrushPoints.Add(new int[] { 0, y, z });
                        }
                    }
                }
            }

            // Covers the empty case above, such as a radius smaller than a voxel: the brush then
            // paints only the picked voxel.
            if (BrushPoints.Count == 0)
            {
                BrushPoints.Add(new int[3] { 0, 0, 0 });
            }

            MiceRenderer.SetBrushRadius(radius);
        }

        /// <summary>
        /// Enable and Disable pair the control's enabled state with the renderer's drawing, so a
        /// disabled window does not draw.
        /// </summary>
        public void Enable()
        {
            this.Enabled = true;
            if (Renderer != null)
            {
                Renderer.DrawOn();
            }
        }

        public void Disable()
        {
            this.Enabled = false;
            if (Renderer != null)
            {
                Renderer.DrawOff();
            }
        }

        /// <summary>
        /// These hide the base Show and Hide with new, so only calls made through a
        /// VisualizationWindow reference also switch drawing on or off.
        /// </summary>
        public new void Show()
        {
            base.Show();
            Enable();
        }

        public new void Hide()
        {
            base.Hide();
            Disable();
        }

        /// <summary>
        /// Lays out the drop overlays from the render panel size: REPLACE over the top half, FUSE
        /// over the bottom half, ADD over nearly all of it. With ButtonMargin 10 and a 594x547
        /// panel: delta 20, es 5, half height 273, so REPLACE is (10,10,574,258), FUSE is
        /// (10,278,574,258), leaving a 10 pixel gap, and ADD is (10,10,574,527).
        /// </summary>
        protected override void OnSizeChanged(EventArgs e)
        {
            base.OnSizeChanged(e);
            int delta = ButtonMargin * 2;
            int es = ButtonMargin / 2;

            int height = renderPanel.Height / 2;
            int h = height - delta + es;
            int w = renderPanel.Width - delta;

            Rectangle replaceRect = new Rectangle(ButtonMargin, ButtonMargin, w, h);
            Rectangle fuseRect = new Rectangle(ButtonMargin, height + ButtonMargin - es, w, h);
            Rectangle addRect = new Rectangle(ButtonMargin, ButtonMargin, w, renderPanel.Height - (delta));

            replaceButton.Bounds = replaceRect;
            fuseButton.Bounds = fuseRect;
            addButton.Bounds = addRect;
        }

        /// <summary>
        /// Creates both interactor styles once and attaches the event handlers; switching view mode
        /// later only swaps which style the interactor uses. The image style starts active to match
        /// the axial default set in SetupButtons.
        /// </summary>
        private void SetupStyles()
        {
            Interactor = RenderWindow.GetInteractor();

            // 3D
            Style3D = vtkInteractorStyleSwitch.New();
            Style3D.SetCurrentStyleToTrackballCamera();
            Style3D.AutoAdjustCameraClippingRangeOn();
            Style3D.CharEvt += CharEvt;

            // 2D
            Style2D = vtkInteractorStyleImage.New();
            // Wheel events on the 2D style go to the slice handlers, which resize the brush
            // instead while QuickErase is on.
            Style2D.MouseWheelForwardEvt += SliceUp;
            Style2D.MouseWheelBackwardEvt += SliceDown;
            Style2D.StartWindowLevelEvt += WindowLevelStart;
            Style2D.EndWindowLevelEvt += WindowLevelEnd;
            Style2D.WindowLevelEvt += WindowLevel;
            Style2D.MouseMoveEvt += MouseMoveEvent;
            Style2D.LeaveEvt += LeaveEvt;
            // Key press and the char handler are attached to the interactor, so they run whichever
            // style is active; key release is attached only to the 2D style.
            Interactor.KeyPressEvt += KeyPressEvt;
            Style2D.KeyReleaseEvt += KeyReleaseEvt;
            Interactor.CharEvt += CharEvt;

            Interactor.SetInteractorStyle(Style2D);
            Interactor.LeftButtonPressEvt += LeftButtonPress;

            Style3D.SetCurrentRenderer(Renderer);
            Style2D.SetCurrentRenderer(Renderer);
        }

        /// <summary>
        /// Hides the voxel readout when the pointer leaves the render window.
        /// </summary>
        private void LeaveEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            MiceRenderer.HideValue();
        }

        /// <summary>
        /// Keyboard shortcuts. Each handled key ends with SetKeyCode(0) so the active VTK style's
        /// own character handling does not also act on it. When GetControlKey returns the value
        /// tested here only c (copy) and e (export) are handled and every other key returns
        /// unchanged.
        /// </summary>
        private void CharEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            string s = Interactor.GetKeySym().ToLower();

            if(Interactor.GetControlKey() == -128)
            {
                if (s == "c")
                {
                    CopyImage();
                    Interactor.SetKeyCode(0);
                }
                else if(s == "e")
                {
                    ExportImage();
                    Interactor.SetKeyCode(0);
                }
                return;
            }

            switch (s)
            {
                case "r":
                    {
                        // Weird things happen if we also allow rotation
                        Interactor.SetKeyCode(0);
                        break;
                    }
                // 3, x, y and z check the matching orientation item, which switches the view
                // through ViewButtonCheckedChanged exactly as a menu click would.
                case "3":
                    {
                        volButton.Checked = true;
                        Interactor.SetKeyCode(0);
                        break;
                    }
                case "x":
                    {
                        sagButton.Checked = true;
                        Interactor.SetKeyCode(0);
                        break;
                    }
                case "y":
                    {
                        corButton.Checked = true;
                        Interactor.SetKeyCode(0);
                        break;
                    }
                case "z":
                    {
                        axButton.Checked = true;
                        Interactor.SetKeyCode(0);
                        break;
                    }
                case "up":
                    {
                        SliceUp();
                        Interactor.SetKeyCode(0);
                        break;
                    }
                case "down":
                    {
                        SliceDown();
                        Interactor.SetKeyCode(0);
                        break;
                    }
                default:
                    break;
            }
        }

        /// <summary>
        /// Holding the left Alt key enters QuickErase once, tints the brush cursor red, and
        /// redraws; the key release handler below reverses both.
        /// </summary>
        private void KeyPressEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            if (!QuickErase && Interactor.GetKeySym() == "Alt_L")
            {
                QuickErase = true;
                MiceRenderer.SetBrushColor(0.8, 0.2, 0.3);
                Render();
            }
        }

        private void KeyReleaseEvt(vtkObject sender, vtkObjectEventArgs e)
        {
            if (Interactor.GetKeySym() == "Alt_L" && QuickErase)
            {
                QuickErase = false;
                MiceRenderer.SetBrushColor(1, 1, 1);
                Render();
            }
        }

        /// <summary>
        /// Paints or erases at the display position when a paint mode is on and the selected item
        /// can be picked there. Writing happens only with the left button down; with QuickErase the
        /// Brush mode writes 0 instead of 1. Returns true whenever the pick succeeded, even without
        /// painting, which tells MouseMoveEvent to skip the readout.
        /// </summary>
        private bool PaintIt(int[] posDisplay)
        {
            if (PaintMode != VisualizationPaintMode.None)
            {
                if (visualizationControl.SelectedItem != null && visualizationControl.SelectedItem.PickCords(posDisplay, Renderer))
                {
                    if (MouseButtons == MouseButtons.Left && visualizationControl.SelectedItem != null)
                    {
                        if (!QuickErase)
                        {
                            if (PaintMode == VisualizationPaintMode.Brush)
                            {
                                DrawBrush(visualizationControl.SelectedItem.PickedCords, 1);
                            }
                            else if (PaintMode == VisualizationPaintMode.Erase)
                            {
                                DrawBrush(visualizationControl.SelectedItem.PickedCords, 0);
                            }
                            else if (PaintMode == VisualizationPaintMode.RegionGrow && regionGrowPending)
                            {
                                regionGrowPending = false;
                                RegionGrow(visualizationControl.SelectedItem.PickedCords);
                            }

                        }
                        else
                        {
                            if (PaintMode == VisualizationPaintMode.Brush)
                            {
                                DrawBrush(visualizationControl.SelectedItem.PickedCords, 0);
                            }
                        }

                        // Marks the current frame's data modified so VTK picks up the voxel
                        // changes on the next render.
                        visualizationControl.SelectedItem.Item.FrameData[visualizationControl.SelectedItem.CurrentFrame].Modified();
                    }

                    // The brush cursor follows the pick on every successful move, painting or not;
                    // while Locked the RenderEvt lets other windows redraw.
                    MiceRenderer.SetBrushPosition(visualizationControl.SelectedItem.PickedWorldPosition);
                    Render();
                    if (Locked && !eventLock)
                        RenderEvt?.Invoke(this, EventArgs.Empty);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Runs painting first; the readout is built only when painting did not pick and no mouse
        /// button is down. One line per item with data, prefixed with the item name when more than
        /// one item is shown, and the readout is hidden when no line was produced.
        /// </summary>
        private void MouseMoveEvent(object sender, vtkObjectEventArgs e)
        {
            int[] posDisplay = Interactor.GetEventPosition();

            if (!PaintIt(posDisplay))
            {
                if (MouseButtons == MouseButtons.None)
                {
                    if (MiceRenderer.ShowVoxelValue || MiceRenderer.ShowVoxelIndex)
                    {
                        string value = "";
                        int count = 0;
                        bool showNames = MiceRenderer.NumberOfItems > 1;
                        foreach (RenderItem r in MiceRenderer.RenderItems)
                        {
                            if (r.Item != null)
                            {
                                string rr = GetValueString(posDisplay, r, showNames);
                                if (rr.Length > 0)
                                {
                                    value += rr + "\n";
                                    count++;
                                }
                            }
                        }
                        if (count > 0)
                        {
                            MiceRenderer.SetValueText(Encoding.UTF8.GetString(Encoding.Default.GetBytes(value)), posDisplay[0], posDisplay[1]);
                        }
                        else
                        {
                            MiceRenderer.HideValue();
                        }
                    }
                }
            }

            // Runs after the readout in every case, painting or not, so the image style still
            // receives the move.
            Style2D.OnMouseMove();
        }

        /// <summary>
        /// Writes the byte value at every brush offset around the picked voxel of the selected
        /// item; values are 1 to paint and 0 to erase.
        /// </summary>
        private void DrawBrush(int[] pickedCords, byte v)
        {
            foreach (int[] p in BrushPoints)
            {
                visualizationControl.SelectedItem.SetVoxelAsByte(pickedCords[0] + p[0], pickedCords[1] + p[1], pickedCords[2] + p[2], v);
            }
        }

        /// <summary>
        /// Flood-fills from the picked voxel into a new ROI. The intensity range is the min and max
        /// of the selected item's voxels under the brush footprint, skipping offsets outside the
        /// volume. The fill is breadth-first over 6-connected neighbours: each pass expands the
        /// last list in stackAdded, CheckAdd marks every voxel it examines in processedImage so
        /// none is tested twice, and the loop ends when a pass adds nothing.
        /// </summary>
        private void RegionGrow(int[] pickedCords)
        {
            float mean = 0;
            // If every footprint offset lies outside the volume these stay at their start values,
            // min above max, so no neighbour can pass the range test and only the picked voxel is
            // written.
            float maxV = float.MinValue;
            float minV = float.MaxValue;
            float d;

            int valueCount = 0;

            int dx, dy, dz;

            dx = 0;
            dy = 0;
            dz = 0;

            for (var i = 0; i < BrushPoints.Count; i++)
            {
                dx = pickedCords[0] + BrushPoints[i][0];
                dy = pickedCords[1] + BrushPoints[i][1];
                dz = pickedCords[2] + BrushPoints[i][2];

                if (dx > -1 && dy > -1 && dz > -1 &&
                    dx < visualizationControl.SelectedItem.Item.Geometry.SizeX &&
                    dy < visualizationControl.SelectedItem.Item.Geometry.SizeY &&
                    dz < visualizationControl.SelectedItem.Item.Geometry.SizeZ)
                {
                    d = visualizationControl.SelectedItem.GetVoxelFloat(dx, dy, dz);
                    mean += d;
                    if (d > maxV)
                        maxV = d;
                    if (d < minV)
                        minV = d;
                    valueCount++;
                }
            }

            mean /= BrushPoints.Count;

            // One flag per voxel of the selected item, sized to its full X by Y by Z grid.
            bool[,,] processedImage = new bool[visualizationControl.SelectedItem.Item.Geometry.SizeX, visualizationControl.SelectedItem.Item.Geometry.SizeY, visualizationControl.SelectedItem.Item.Geometry.SizeZ];

            List<List<int[]>> stackAdded = new List<List<int[]>>();
            List<int[]> added = new List<int[]>();

            added.Add(pickedCords);

            stackAdded.Add(added);

            while (added.Count > 0)
            {
                added = new List<int[]>();
                foreach (int[] point in stackAdded[stackAdded.Count - 1])
                {
                    int x = point[0];
                    int y = point[1];
                    int z = point[2];

                    int xp1 = x + 1;
                    int yp1 = y + 1;
                    int zp1 = z + 1;

                    int xn1 = x - 1;
                    int yn1 = y - 1;
                    int zn1 = z - 1;

                    CheckAdd(xn1, y, z, minV, maxV, visualizationControl.SelectedItem, processedImage, added);
                    CheckAdd(xp1, y, z, minV, maxV, visualizationControl.SelectedItem, processedImage, added);

                    CheckAdd(x, yp1, z, minV, maxV, visualizationControl.SelectedItem, processedImage, added);
                    CheckAdd(x, yn1, z, minV, maxV, visualizationControl.SelectedItem, processedImage, added);

                    CheckAdd(x, y, zp1, minV, maxV, visualizationControl.SelectedItem, processedImage, added);
                    CheckAdd(x, y, zn1, minV, maxV, visualizationControl.SelectedItem, processedImage, added);
                }

                if (added.Count > 0)
                {
                    stackAdded.Add(added);
                }
            }

            // The ROI comes from the owning control; if none is returned the grown region is
            // discarded. Every voxel from every pass, the seed included, is set to 1 before the
            // frame is marked modified.
            RenderItem roi = visualizationControl.AddRoi();
            if (roi != null)
            {
                foreach (List<int[]> listA in stackAdded)
                {
                    foreach (int[] point in listA)
                    {
                        roi.SetVoxelAsByte(point[0], point[1], point[2], 1);
                    }
                }
                roi.Item.FrameData[roi.CurrentFrame].Modified();
            }
        }

        /// <summary>
        /// Adds a voxel to the current pass only if it lies inside the item's grid, has not been
        /// examined before and its value is within [min, max] inclusive. A voxel is marked examined
        /// even when its value fails the range, so it is never retested from another neighbour.
        /// </summary>
        public void CheckAdd(int x, int y, int z, float min, float max, RenderItem item, bool[,,] processedImage, List<int[]> points)
        {
            if (x >= 0 && x < item.Item.Geometry.SizeX &&
                    y >= 0 && y < item.Item.Geometry.SizeY &&
                    z >= 0 && z < item.Item.Geometry.SizeZ &&
                    !processedImage[x, y, z])
            {
                processedImage[x, y, z] = true;
                float d = item.GetVoxelFloat(x, y, z);
                if (d >= min && d <= max)
                {
                    points.Add(new int[] { x, y, z });
                }
            }
        }

        /// <summary>
        /// Builds one readout line for an item. Index and position use PickedCords from the pick
        /// made here.
        /// </summary>
        private string GetValueString(int[] posDisplay, RenderItem item, bool showName)
        {
            // Example result with names shown: "CT: 12.5 ix: 40 iy: 63 iz: 7", followed by the
            // px/py/pz part when positions are enabled.
            string value = "";
            // Stays empty when the pick fails, which FormatNumberString prints as "0".
            double[] v = new double[0];
            if (showName)
                value += item.Item.Image4DName + ": ";
            bool picked = item.PickCords(posDisplay, Renderer);
            if (MiceRenderer.ShowVoxelValue)
            {
                if (picked)
                {
                    v = item.PickValue();
                }
                value += FormatNumberString(v);
            }
            if (MiceRenderer.ShowVoxelIndex)
            {
                value += " ix: " + item.PickedCords[0].ToString() + " iy: " + item.PickedCords[1].ToString() + " iz: " + item.PickedCords[2].ToString();
            }
            if (MiceRenderer.ShowVoxelPosition)
            {
                Vector3 p = item.Item.Geometry.GetCenterOfVoxel(item.PickedCords[0], item.PickedCords[1], item.PickedCords[2]);
                value += " px: " + p[0].ToString("0.00") + " py: " + p[1].ToString("0.00") + " pz: " + p[2].ToString("0.00");
            }
            return value;
        }

        /// <summary>
        /// Joins component values with ", ". Zero prints as "0"; magnitudes strictly between 0.0001
        /// and 1e6 use up to four decimals, so 0.5 gives "0.5"; anything else uses exponent form,
        /// so 1234567 gives "1.234567e+006".
        /// </summary>
        private string FormatNumberString(double[] v)
        {
            string value = "";
            if (v.Length == 0)
                return "0";

            for (var i = 0; i < v.Length; i++)
            {
                if (i > 0)
                {
                    value += ", ";
                }
                double av = Math.Abs(v[i]);
                if (av == 0)
                {
                    value += "0";
                }
                else
                {
                    value += (av < 1e6 && av > 0.0001) ? v[i].ToString("0.####") : v[i].ToString("e");
                }
            }

            return value;
        }

        internal RenderItem GetRenderItem(VisualizationItem itemR)
        {
            return MiceRenderer.GetRenderItem(itemR);
        }

        /// <summary>
        /// A left press in a 2D view runs one paint step with regionGrowPending set, so region
        /// growing happens on the press only. Two presses within 200 ms toggle the full screen
        /// button, and a press on an unselected window selects it.
        /// </summary>
        private void LeftButtonPress(object sender, vtkObjectEventArgs e)
        {
            int[] posDisplay = Interactor.GetEventPosition();

            if (MiceRenderer.ViewMode != MiceRenderer.ViewportViewMode.XYZ)
            {
                regionGrowPending = true;
                PaintIt(posDisplay);
                regionGrowPending = false;
            }

            DateTime dt = DateTime.Now;
            if ((dt - lastClick).TotalMilliseconds < 200)
            {
                fullScreenButton.Checked = !fullScreenButton.Checked;
            }
            lastClick = dt;

            if (!Selected)
                Selected = true;
        }

        /// <summary>
        /// Moves the slider by delta with eventLock set, which PaintIt reads before raising
        /// RenderEvt.
        /// </summary>
        public void SliceStep(int delta)
        {
            eventLock = true;
            sliceControl.Value += delta;
            eventLock = false;
        }

        /// <summary>
        /// Wheel forward steps the slice, or with QuickErase asks the owner to enlarge the brush
        /// through BrushSizeUpEvt; wheel backward below mirrors this.
        /// </summary>
        private void SliceUp(object sender, EventArgs e)
        {
            if (!QuickErase)
            {
                SliceUp();
            }
            else
            {
                BrushSizeUpEvt?.Invoke(this, EventArgs.Empty);
            }
        }

        private void SliceDown(object sender, EventArgs e)
        {
            if (!QuickErase)
            {
                SliceDown();
            }
            else
            {
                BrushSizeDownEvt?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Up lowers the slider value and SliceDown raises it; the slider's ValueChanged handler
        /// then moves the renderer to that slice.
        /// </summary>
        public void SliceUp()
        {
            sliceControl.Value--;
        }

        /// <summary>
        /// The loop variants do nothing in 3D views and leave the stepping to the slider's own
        /// LoopUp and LoopDown.
        /// </summary>
        public void SliceUpLoop()
        {
            if (!Is3d)
            {
                sliceControl.LoopUp();
            }
        }

        public bool AtSliceMin
        {
            get
            {
                return sliceControl.AtSliceMin;
            }
        }

        public bool AtSliceMax
        {
            get
            {
                return sliceControl.AtSliceMax;
            }
        }

        public void SliceDownLoop()
        {
            if (!Is3d)
            {
                sliceControl.LoopDown();
            }
        }

        public void SliceDown()
        {
            sliceControl.Value++;
        }

        public void SetFirstSlice()
        {
            sliceControl.Value = 0;
        }

        public void SetLastSlice()
        {
            sliceControl.Value = sliceControl.MaxValue;
        }

        void WindowLevelStart(object sender, EventArgs e)
        {
        }

        void WindowLevelEnd(object sender, EventArgs e)
        {
        }

        void WindowLevel(object sender, EventArgs e)
        {
        }

        private void EndPick(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Renders the whole VTK window, which holds only this window's renderer.
        /// </summary>
        public void Render()
        {
            RenderWindow.Render();
        }

        public void ClearItem(VisualizationItem item)
        {
            ClearItems(new List<VisualizationItem>() { item });
        }

        /// <summary>
        /// Removes the given items from the renderer and disables the slider when the first item
        /// has no data left.
        /// </summary>
        public void ClearItems(List<VisualizationItem> item)
        {
            MiceRenderer.ClearItems(item);
            Render();
            if (sliceControl.Enabled && MiceRenderer.GetFirstItem().Item == null)
            {
                sliceControl.Enabled = false;
            }
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes every item, disables the slider and raises ItemsChanged.
        /// </summary>
        public void ClearItems()
        {
            MiceRenderer.Clear();
            Render();
            sliceControl.Enabled = false;
            ItemsChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Six equal cells in a 3 by 2 grid: 0 to 2 fill the top row left to right and 3 to 5 the
        /// bottom row, since y fractions are measured from the parent's top. Any other index
        /// throws.
        /// </summary>
        public void SetViewportSixPort(int viewport)
        {
            IsFullScreen = false;
            switch (viewport)
            {
                case 0:
                    SetViewport(0, 0, 1.0 / 3.0, 0.5);
                    break;
                case 1:
                    SetViewport(1.0 / 3.0, 0, 2.0 / 3.0, 0.5);
                    break;
                case 2:
                    SetViewport(2.0 / 3.0, 0, 1, 0.5);
                    break;
                case 3:
                    SetViewport(0, .5, 1 / 3.0, 1);
                    break;
                case 4:
                    SetViewport(1.0 / 3.0, .5, 2.0 / 3.0, 1);
                    break;
                case 5:
                    SetViewport(2.0 / 3.0, .5, 1, 1);
                    break;
                default:
                    throw new Exception("Invalid viewport.");
            }
        }

        /// <summary>
        /// Four quarters: 0 top left, 1 top right, 2 bottom left, 3 bottom right; any other index
        /// throws.
        /// </summary>
        public void SetViewportFourPort(int viewport)
        {
            IsFullScreen = false;
            switch (viewport)
            {
                case 0:
                    SetViewport(0, 0, 0.5, 0.5);
                    break;
                case 1:
                    SetViewport(.5, 0, 1, .5);
                    break;
                case 2:
                    SetViewport(0, .5, 0.5, 1);
                    break;
                case 3:
                    SetViewport(.5, .5, 1, 1);
                    break;
                default:
                    throw new Exception("Invalid viewport.");
            }
        }

        /// <summary>
        /// Three full-height columns, 0 on the left; any other index throws.
        /// </summary>
        public void SetViewportLeftRightThreePort(int viewport)
        {
            IsFullScreen = false;
            switch (viewport)
            {
                case 0:
                    SetViewport(0, 0, 1.0 / 3.0, 1);
                    break;
                case 1:
                    SetViewport(1.0 / 3.0, 0, 2.0 / 3.0, 1);
                    break;
                case 2:
                    SetViewport(2.0 / 3.0, 0, 1, 1);
                    break;
                default:
                    throw new Exception("Invalid viewport.");
            }
        }

        /// <summary>
        /// Two full-width rows, 0 on top; any other index throws.
        /// </summary>
        public void SetViewportTopBottom(int viewport)
        {
            IsFullScreen = false;
            switch (viewport)
            {
                case 0:
                    SetViewport(0, 0, 1, 0.5);
                    break;
                case 1:
                    SetViewport(0, .5, 1, 1);
                    break;
                default:
                    throw new Exception("Invalid viewport.");
            }
        }

        /// <summary>
        /// Two full-height halves, 0 on the left; any other index throws.
        /// </summary>
        public void SetViewportLeftRight(int viewport)
        {
            IsFullScreen = false;
            switch (viewport)
            {
                case 0:
                    SetViewport(0, 0, 0.5, 1);
                    break;
                case 1:
                    SetViewport(0.5, 0, 1, 1);
                    break;
                default:
                    throw new Exception("Invalid viewport.");
            }
        }

        public void SetViewportFull()
        {
            IsFullScreen = true;
            SetViewport(0, 0, 1, 1);
        }

        /// <summary>
        /// Stores the fractional rectangle so UpdateViewport can recompute the bounds again later
        /// from the parent's size.
        /// </summary>
        public void SetViewport(double sx, double sy, double ex, double ey)
        {
            currentViewport = new double[] { sx, sy, ex, ey };
            UpdateViewport();
        }

        /// <summary>
        /// Start rounds down and end rounds up, then one pixel is taken off each dimension.
        /// Example: parent 1000x800 and (0.5, 0, 1, 0.5) give start (500, 0), end (1000, 400) and
        /// size 499x399. Needs a parent, since Parent is read.
        /// </summary>
        public void UpdateViewport()
        {
            Point start = new Point((int)Math.Floor(Parent.Width * currentViewport[0]), (int)Math.Floor(Parent.Height * currentViewport[1]));
            Point end = new Point((int)Math.Ceiling(Parent.Width * currentViewport[2]), (int)Math.Ceiling(Parent.Height * currentViewport[3]));
            Size size = new Size(end.X - start.X - 1, end.Y - start.Y - 1);
            this.Bounds = new Rectangle(start, size);
        }

        private void clearButtonClick(object sender, EventArgs e)
        {
            ClearItems();
        }

        /// <summary>
        /// Sets IsFullScreen and asks the owner to resize through the matching event; in 3D views
        /// the interactor is switched to the 2D style for the duration of the request and back to
        /// the 3D style after it.
        /// </summary>
        private void fullScreenButtonCheckedChanged(object sender, EventArgs e)
        {
            if (fullScreenButton.Checked)
            {
                IsFullScreen = true;
                if (Is3d)
                {
                    Interactor.SetInteractorStyle(Style2D);
                }
                RequestFullScreen?.Invoke(this, EventArgs.Empty);
                if (Is3d)
                {
                    Interactor.SetInteractorStyle(Style3D);
                }
            }
            else
            {
                IsFullScreen = false;
                if (Is3d)
                {
                    Interactor.SetInteractorStyle(Style2D);
                }
                RequestMinimizeScreen?.Invoke(this, EventArgs.Empty);
                if (Is3d)
                {
                    Interactor.SetInteractorStyle(Style3D);
                }
            }
        }

        /// <summary>
        /// Moves the renderer to the slider's value and redraws; slider changes from code and from
        /// the user both pass through here.
        /// </summary>
        private void sliceControlValueChanged(object sender, EventArgs e)
        {
            int v = sliceControl.Value;
            int vr = MiceRenderer.CurrentSlice;
            MiceRenderer.SetSlice(sliceControl.Value);
            Render();
        }

        /// <summary>
        /// Slab thickness is the renderer's single-slice thickness times the slider's thickness
        /// count, for example 2.5 times 4 gives 10.
        /// </summary>
        private void sliceControlThicknessChanged(object sender, EventArgs e)
        {
            MiceRenderer.SlabThickness = MiceRenderer.SliceThickness * sliceControl.Thickness;
            Render();
        }

        /// <summary>
        /// Opens the viewport settings modally, passing this window's renderer and every renderer
        /// of the owning control.
        /// </summary>
        private void renderSettingsButton_Click(object sender, EventArgs e)
        {
            ViewportSettingsForm form = new ViewportSettingsForm(MiceRenderer, visualizationControl.GetAllRenderers());
            form.ShowDialog();
        }

        private void exportImagebarButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            ExportImage();
        }

        private void ExportImage()
        {
            ExportRenderForm form = new ExportRenderForm(visualizationControl);
            form.ShowDialog();
        }

        /// <summary>
        /// Copies the current render to the clipboard as a bitmap; shared by the menu item and the
        /// copy shortcut in CharEvt.
        /// </summary>
        private void CopyImage()
        {
            Clipboard.SetImage(GetBitmapCurrentFrame());
        }

        private void copyToClipboardButtonItem_ItemClick(object sender, ItemClickEventArgs e)
        {
            CopyImage();
        }
    }
}
