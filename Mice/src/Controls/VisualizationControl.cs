/*
 * Hosts six VTK render windows in a DevExpress user control, beside a side panel that lists the
 * items of the selected window's renderer and edits their window level, colour map, opacity,
 * interpolation, shading, clipping, frame playback and ROI painting. Each window raises events for
 * selection, camera, orientation, render and full screen, and this control relays them to the
 * other locked windows, so locked windows share camera, view mode and render calls. Selecting a
 * window sets SelectedRenderer, UpdateItems rebuilds the tree from that renderer, and focusing a
 * tree node sets SelectedItem through UpdateSelected; most editors and buttons then act only on
 * SelectedItem. Images arrive through ProcessNodeEvent and AddImage, which marshal onto the UI
 * thread with Invoke. ROIs can be created, converted from images, interpolated, measured and
 * exported to files, process panels or a database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.ComponentModel;
using System.Data;
using System.IO;
using System.Globalization;

using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.ViewInfo;
using DevExpress.XtraBars;
using DevExpress.XtraBars.Docking;
using DevExpress.Utils.Extensions;
using DevExpress.XtraTreeList.Nodes;
using Kitware.VTK;

using Mice;
using Mice.Nodes;
using Mice.Types;
using Mice.Controls.Visualization;
using Mice.Visualization;
using ColorMap = Mice.Visualization.ColorMap;
using Mice.Utility.UI;
using Mice.Utility.VTK;
using Mice.Utility.Painting;
using Mice.Utility.DataManagement;
using Mice.Utility.Dicom;
using Mice.Utility.Settings;


namespace Mice.Controls
{
    /// <summary>
    /// Owns the six VisualizationWindow instances for its whole lifetime. Windows is filled once in
    /// the constructor and never grows or shrinks, so list index i is always viewport slot i and
    /// external port i + 1.
    /// </summary>
    internal class VisualizationControl : XtraUserControl
    {

        #region Class Variables

        delegate void EventArgsDelegateColor(VisualizationItem e);
        delegate void EventArgsDelegatePlot(vtkPiecewiseFunction e);
        delegate void EventArgsDelegateWindow(VisualizationItem e);

        private List<VisualizationWindow> Windows;
        /// <summary>
        /// The window whose renderer feeds the item list. The constructor sets it to the first
        /// window and afterwards only SelectWindow changes it, so paint, frame and export code may
        /// read it without a null check in most paths.
        /// </summary>
        private VisualizationWindow SelectedWindow;
        /// <summary>
        /// Current playback direction, read by Play. The reverse button sets it directly, and in
        /// ping-pong mode Play overwrites it whenever playback reaches either end.
        /// </summary>
        private bool reversePlayDirection;
        /// <summary>
        /// A single button editor shared by every titled row of the item list. Its five glyph
        /// buttons carry Tag strings that Edit_ButtonClick switches on, so a renamed tag silently
        /// stops that button from working.
        /// </summary>
        private RepositoryItemButtonEdit standardEdit;
        /// <summary>
        /// Maps an ROI colour to the index of its status icon in viewportItemsCollection, so ROIs
        /// with the same colour share one icon. Entries are added on first draw and never removed.
        /// </summary>
        private Dictionary<Color, int> roiColors = new Dictionary<Color, int>();
        /// <summary>
        /// Index that the next ROI colour icon will get in viewportItemsCollection. It must stay
        /// equal to the image count, because AddRoiColor records it before appending the icon.
        /// </summary>
        private int roiCounter;
        /// <summary>
        /// Process panels that receive the drag payload built when a tree row starts to be dragged.
        /// </summary>
        private List<MiceProcessControl> MicePanels;
        /// <summary>
        /// Taken from the database control; its SelectedConnection decides where the quick database
        /// exports go, and a null connection produces the "No Database" message.
        /// </summary>
        private DataConnectionManager dataConnectionManager;
        /// <summary>
        /// Number written into the next default ROI name. It starts at 1 and is only ever
        /// incremented, so names stay unique within this control even after ROIs are deleted.
        /// </summary>
        private int ROINumberCounter;

        // class public
        public delegate void ExportRoiEvtHandler(NodeMaskROIDefinition node);
        /// <summary>
        /// Raised from the popup menu's "To Selected Process" item with a mask-definition node for
        /// the selected ROI. With no handler attached the click does nothing.
        /// </summary>
        public event ExportRoiEvtHandler ExportRoiEvt;

        #endregion Class Variables


        #region Properties

        /// <summary>
        /// Created on the first ROI statistics request together with DataViewer and reused
        /// afterwards; while null, the next request builds both.
        /// </summary>
        public DockPanel ROIStatPanel { get; set; }

        public MetadataViewerControl DataViewer { get; set; }

        /// <summary>
        /// Dock panel that hosts this control. It must be set before ROI statistics are requested,
        /// because its DockManager creates and docks the statistics panel.
        /// </summary>
        public DockPanel Panel { get; set; }

        /// <summary>
        /// Normally set by UpdateSelected from the focused tree node's Tag. Nearly every handler
        /// checks it for null first and does nothing without it.
        /// </summary>
        public Mice.Controls.Visualization.RenderItem SelectedItem { get; set; }
        /// <summary>
        /// Written only through SetSelectedRenderer, which also rebuilds the item list, so the list
        /// always reflects this renderer after a change.
        /// </summary>
        public MiceRenderer SelectedRenderer { get; private set; }

        #endregion Properties


        #region Constructors

        /// <summary>
        /// dbControl must not be null, since its ConnectionManager is read here. The order is:
        /// designer controls, editor events, six windows and their events, the shared row editor,
        /// the tree's editor callback, the ROI icon counter, and finally the layout.
        /// </summary>
        public VisualizationControl(List<MiceProcessControl> micePanels, DatabaseControl dbControl)
        {
            Windows = new List<VisualizationWindow>();
            MicePanels = micePanels;

            // Must run before everything below, which subscribes to and configures the
            // designer-created track bar, selector, editors and image collection.
            InitializeComponent();

            // The frame bar starts disabled and becomes enabled only when an item with more than
            // one frame is selected; SetFrame ignores value changes while it is disabled.
            this.frameTrackBar.Enabled = false;
            this.frameTrackBar.ValueChanged += new EventHandler(trackBar_ValueChanged);

            this.viewportSelector.ActiveViewportsChanged += new ViewPortSelector.ChangedEventHandler(viewportSelector_ValueChanged);
            this.viewportSelector.SelectedViewportsChanged += new ViewPortSelector.ChangedEventHandler(ViewportSelector_SelectedViewportsChanged);

            this.colorEdit.ValueChanged += new Mice.Visualization.ColorEdit.ChangedEventHandler(colorEdit_ValueChanged);
            this.opacityEdit.ValueChanged += new Mice.Visualization.PlotEdit.ChangedEventHandler(opacityEdit_ValueChanged);
            this.windowEdit.ValueChanged += new Mice.Visualization.WindowEdit.ChangedEventHandler(windowEdit_ValueChanged);

            this.dataConnectionManager = dbControl.ConnectionManager;

            this.ROINumberCounter = 1;

            // Creates one window per slot, named "1" to "6". Each starts at its own six-port
            // position; SetupViewports at the end of the constructor then applies the selector's
            // actual layout.
            for (int i = 0; i < 6; i++)
            {
                VisualizationWindow visualWin = new VisualizationWindow(this, (i + 1).ToString());
                Windows.Add(visualWin);
                this.renderPanelControl.Controls.Add(visualWin);
                visualWin.SetViewportSixPort(i);
                visualWin.Anchor = AnchorStyles.None;

                // These handlers let the control resize the layout and keep locked windows in step
                // with the window that raised the event.
                visualWin.RequestFullScreen += new VisualizationWindow.ChangedEventHandler(WinRequestFullScreen);
                visualWin.RequestMinimizeScreen += new VisualizationWindow.ChangedEventHandler(WinRequestMinimizeScreen);

                visualWin.ItemsChanged += new VisualizationWindow.ChangedEventHandler(WinItemsChanged);
                visualWin.RenderEvt += new VisualizationWindow.ChangedEventHandler(WinRenderEvent);
                visualWin.CameraModifiedEvt += new VisualizationWindow.ChangedEventHandler(WinCameraModifiedEvt);
                visualWin.OrientationChanged += new VisualizationWindow.ChangedEventHandler(WinOrientationChanged);
            }


            // The first window is marked selected before GotSelection is subscribed in the loop
            // below, so no selection event fires here and SelectedWindow has to be assigned
            // directly.
            this.Windows.First().Selected = true;
            this.SelectedWindow = this.Windows.First();

            foreach (VisualizationWindow w in Windows)
            {
                // From here on, setting a window's Selected raises GotSelection, which runs
                // SelectWindow and refreshes the item list.
                w.GotSelection += new VisualizationWindow.ChangedEventHandler(WinGotSelection);

                // The windows only ask for a size step; the handlers change the spin edit, whose
                // own change handler applies the new brush to the selected window.
                w.BrushSizeUpEvt += new VisualizationWindow.ChangedEventHandler(Win_BrushSizeUpEvt);
                w.BrushSizeDownEvt += new VisualizationWindow.ChangedEventHandler(Win_BrushSizeDownEvt);
            }

            // init
            this.standardEdit = new RepositoryItemButtonEdit();

            // A new button editor already holds one button, which becomes the visibility toggle;
            // buttons 1 to 4 are appended after it. The order matters because ROI rows remove the
            // button at index 1, the edit button, while drawing.
            this.standardEdit.Buttons[0].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            this.standardEdit.Buttons[0].Image = this.viewportItemsCollection.Images[0];
            this.standardEdit.Buttons[0].Tag = "show";

            this.standardEdit.Buttons.Add(new EditorButton());
            this.standardEdit.Buttons[1].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            this.standardEdit.Buttons[1].Image = this.viewportItemsCollection.Images[5];
            this.standardEdit.Buttons[1].Tag = "edit";

            this.standardEdit.Buttons.Add(new EditorButton());
            this.standardEdit.Buttons[2].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            this.standardEdit.Buttons[2].Image = this.viewportItemsCollection.Images[1];
            this.standardEdit.Buttons[2].Tag = "down";

            this.standardEdit.Buttons.Add(new EditorButton());
            this.standardEdit.Buttons[3].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            this.standardEdit.Buttons[3].Image = this.viewportItemsCollection.Images[2];
            this.standardEdit.Buttons[3].Tag = "up";

            this.standardEdit.Buttons.Add(new EditorButton());
            this.standardEdit.Buttons[4].Kind = DevExpress.XtraEditors.Controls.ButtonPredefines.Glyph;
            this.standardEdit.Buttons[4].Image = this.viewportItemsCollection.Images[3];
            this.standardEdit.Buttons[4].Tag = "delete";
            // One click handler serves all five buttons and chooses the action from the clicked
            // button's Tag.
            this.standardEdit.ButtonClick += new ButtonPressedEventHandler(Edit_ButtonClick);

            // Hides the text box so the cell shows only the glyph buttons.
            this.standardEdit.TextEditStyle = TextEditStyles.HideTextEditor;
            this.standardEdit.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;

            // The button column shows the shared button editor only for rows with a non-empty
            // title. Blank rows get no editor.
            this.viewportItemsTreeList.CustomNodeCellEdit += delegate (object sender, DevExpress.XtraTreeList.GetCustomNodeCellEditEventArgs e)
            {

                if (e.Column.FieldName == "buttons")
                {
                    if (e.Node.GetValue("title").ToString().Trim().Length > 0)
                    {
                        e.RepositoryItem = this.standardEdit;
                    }
                    else
                    {
                        e.RepositoryItem = null;
                    }
                }
            };

            // ROI colour icons are appended after the designer images, so the first ROI icon index
            // equals the image count here. This keeps indices 0 to 6 for the fixed glyphs.
            this.roiCounter = this.viewportItemsCollection.Images.Count;

            // Lays the windows out once the selector, windows and panel all exist, so the first
            // display matches the selector state.
            this.SetupViewports();
        }

        #endregion Constructors



        /// <summary>
        /// Propagates the sender's view mode to the other locked windows. The sender is excluded so
        /// it does not set its own mode again.
        /// </summary>
        void WinOrientationChanged(object sender, EventArgs e)
        {
            VisualizationWindow win = (sender as VisualizationWindow);

            foreach (VisualizationWindow w in Windows)
            {
                if (w.Locked && w != win)
                {
                    // Every other locked window takes the view mode of the window that changed;
                    // unlocked windows are left alone.
                    w.SetViewMode(win.MiceRenderer.ViewMode);
                }
            }
        }



        /// <summary>
        /// Mirrors the camera of the changed window into every other locked window. Unlocked
        /// windows keep their own camera.
        /// </summary>
        void WinCameraModifiedEvt(object sender, EventArgs e)
        {
            VisualizationWindow win = (sender as VisualizationWindow);

            // The names are swapped: position holds the focal point and focalPoint holds the
            // position. SetCameraPosition receives them in that order.
            double[] position = win.MiceRenderer.Camera.GetFocalPoint();
            double[] focalPoint = win.MiceRenderer.Camera.GetPosition();
            double[] viewUp = win.MiceRenderer.Camera.GetViewUp();
            double parallelScale = win.MiceRenderer.Camera.GetParallelScale();

            foreach (VisualizationWindow w in Windows)
            {
                if (w.Locked && w != win)
                {
                    w.SetCameraPosition(win.MiceRenderer.Camera, position, focalPoint, viewUp, parallelScale);
                }
            }
        }


        // handler for viewport selector change
        void ViewportSelector_SelectedViewportsChanged(object sender, EventArgs e)
        {
            // Goes through SelectWindow(int), which only sets Selected; the window's GotSelection
            // event then does the actual switch.
            this.SelectWindow(viewportSelector.SelectedViewport);
        }



        /// <summary>
        /// Shrinks the brush by 10% of its current size, so 10 mm becomes 9 mm. The spin edit's
        /// MinValue of 0.0010 stops it from reaching zero.
        /// </summary>
        private void Win_BrushSizeDownEvt(object sender, EventArgs e)
        {
            // Assigning Value raises the spin edit's EditValueChanged, which pushes the new radius
            // to the selected window and renders it.
            this.brushSizeSpinEdit.Value -= this.brushSizeSpinEdit.Value * (decimal)0.1;
        }

        /// <summary>
        /// Grows the brush by 10%, so 10 mm becomes 11 mm.
        /// </summary>
        private void Win_BrushSizeUpEvt(object sender, EventArgs e)
        {
            // Repeated steps compound: two steps from 10 mm give 11 mm and then 12.1 mm.
            this.brushSizeSpinEdit.Value += this.brushSizeSpinEdit.Value * (decimal)0.1;
        }


        /// <summary>
        /// Each new ROI colour gets a status icon appended to the image collection. Its index is
        /// recorded so the tree can show it as the node state image.
        /// </summary>
        private void AddRoiColor(Color c)
        {
            // Dictionary.Add throws on a repeated colour, so callers check ContainsKey first, as
            // the tree's draw handler does.
            this.roiColors.Add(c, this.roiCounter);

            // The icon is 12 pixels, filled with the ROI colour on the title cell's background
            // colour so it blends into the row.
            this.viewportItemsCollection.AddImage(PaintHelper.GenerateStatusIcon(12, c, this.viewportItemsTreeList.Columns["title"].AppearanceCell.BackColor));
            this.roiCounter++;
        }

        /// <summary>
        /// The buttons act on SelectedItem, the focused node, and on the renderer of the selected
        /// window. Nothing happens until both are set.
        /// </summary>
        private void Edit_ButtonClick(object sender, ButtonPressedEventArgs e)
        {
            if (this.SelectedRenderer == null || this.SelectedItem == null)
            {
                return;
            }

            switch ((string)e.Button.Tag)
            {
                case "show":
                    // The toggle flips SelectedItem, but the icon is set on the first selected
                    // tree node; with no selected node neither the item nor the icon changes.
                    if (this.viewportItemsTreeList.Selection.Count > 0)
                    {
                        this.SelectedItem.Visible = !this.SelectedItem.Visible;

                        if (this.SelectedItem.Visible)
                        {
                            // Visible items show no state icon, unless they are ROIs, whose colour
                            // swatch the draw handler puts back on the next paint.
                            this.viewportItemsTreeList.Selection[0].StateImageIndex = -1;
                        }
                        else
                        {
                            // State image 4 is the crossed-eye icon marking a hidden item. -1
                            // clears the state image.
                            this.viewportItemsTreeList.Selection[0].StateImageIndex = 4;
                        }

                        this.SelectedRenderer.Render();
                    }

                    break;

                case "up":
                    // SetLayerUp reports whether the layer actually moved. On success the list is
                    // rebuilt with this item reselected, so focus follows the moved row.
                    if (this.SelectedRenderer.SetLayerUp(this.SelectedItem))
                    {
                        UpdateItems(this.SelectedItem);
                    }
                    break;

                case "edit":
                    // Creates a new blank ROI shaped like the selected image; ROI rows have this
                    // button removed while drawing, and the IsRoi check guards the same case.
                    if (this.SelectedItem != null && !this.SelectedItem.IsRoi)
                    {
                        AddRoi();
                    }
                    break;    

                case "down":
                    // Mirrors the "up" case: the list is rebuilt only when the renderer reports a
                    // change.
                    if (this.SelectedRenderer.SetLayerDown(this.SelectedItem))
                    {
                        UpdateItems(this.SelectedItem);
                    } 
                    break;

                case "delete":
                    // Removes the item from the selected window's renderer only. The rebuild
                    // passes no item, so UpdateSelected takes whatever node the tree focuses
                    // afterwards.
                    if (this.SelectedItem.Item != null)
                    {
                        this.SelectedRenderer.Remove(this.SelectedItem);
                        this.UpdateItems();
                    }
                    break;

                default:
                    break;
            }
        }

        // Add a "blank" ROI to the vizualisation
        internal RenderItem AddRoi(VisualizationItem newItem)
        {
            // The counter is bumped after the callers have already built the name, so names run
            // "ROI 1", "ROI 2" and so on from the starting value of 1.
            this.ROINumberCounter++; // give a unqiue name based on a counter of prior created ROIs
            // New masks start at 40% opacity with nearest-neighbour slicing, so the labels stay
            // see-through and the voxel edges stay crisp.
            newItem.DefaultVisualizationSettings.Opacity = 0.4;
            newItem.DefaultVisualizationSettings.Interpolation = Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Nearest;

            // adding the data to the visualizer, making sure it was added!
            if (this.SelectedRenderer.AddItem(newItem))
            {
                // Looks up the render item the renderer created for newItem; that wrapper, not
                // newItem, is what the tree and editors use.
                RenderItem addedItem = this.SelectedRenderer.GetRenderItem(newItem);

                if (addedItem != null)
                {
                    // UpdateItems selects the new ROI, which makes it SelectedItem before the
                    // brush is turned on. Turning on the brush then targets this mask.
                    this.UpdateItems(addedItem);
                    // Checking the brush runs paintRoundBrush_CheckedChanged, which sets the brush
                    // on SelectedItem, now the new ROI.
                    this.paintRoundBrush.Checked = true;

                    // When the selected window is locked, the same VisualizationItem instance is
                    // offered to every other locked window. The value returned is still the render
                    // item of the selected window.
                    if (this.SelectedWindow.Locked)
                    {
                        foreach (VisualizationWindow win in this.Windows)
                        {
                            if (this.SelectedWindow != win && win.Locked)
                            {
                                // adding the same item to the other windows
                                if (win.MiceRenderer.AddItem(newItem))
                                {
                                    RenderItem item = win.MiceRenderer.GetRenderItem(newItem);

                                    if (item != null)
                                    {
                                        this.paintRoundBrush.Checked = true;
                                    }
                                }
                            }
                        }
                    }

                    return addedItem;
                }
            }

            // Null means the selected renderer refused the item or could not find it afterwards;
            // the other windows are then not touched.
            return null;
        }


        // Add a "blank" ROI to the vizualisation
        internal RenderItem AddRoi()
        {
            // Needs SelectedItem to be set, because the blank mask is built from its
            // VisualizationItem; the name uses the current counter, for example "ROI 1" for the
            // first.
            return AddRoi(VisualizationItem.CreateMask(this.SelectedItem.Item, "ROI " + this.ROINumberCounter.ToString()));
        }

        // Add a ROI from an image to the vizualisation
        internal RenderItem AddRoi(vtkImageData image)
        {
            // Same as the blank overload, but the mask starts from the given image data, with the
            // selected item as template.
            return AddRoi(VisualizationItem.CreateMask(new vtkImageData[] { image }, this.SelectedItem.Item, "ROI " + this.ROINumberCounter.ToString()));
        }

        private void NodeListDragDrop(object sender, System.Windows.Forms.DragEventArgs e)
        {
            e.Effect = System.Windows.Forms.DragDropEffects.None;
        }

        /// <summary>
        /// Any window's item change refreshes the list, but the list always shows the selected
        /// window's renderer, even when another window raised the event.
        /// </summary>
        void WinItemsChanged(object sender, EventArgs e)
        {
            UpdateViewportItems();
        }

        void WinGotSelection(object sender, EventArgs e)
        {
            this.SelectWindow(sender as VisualizationWindow);
        }

        /// <summary>
        /// Deselects the previous window before switching, so only one window is marked selected.
        /// The viewport selector is updated without raising its own change event, as the false
        /// argument shows.
        /// </summary>
        void SelectWindow(VisualizationWindow window)
        {
            if (this.SelectedWindow != null && this.SelectedWindow != window)
            {
                this.SelectedWindow.Selected = false;
            }

            this.SelectedWindow = window;

            // The selector is told which slot to highlight; IndexOf gives the window's slot, 0 to
            // 5.
            viewportSelector.SelectViewport(Windows.IndexOf(window), false);

            // Refreshes SelectedRenderer from the newly selected window, which rebuilds the tree
            // and editors.
            UpdateViewportItems();
        }

        /// <summary>
        /// Setting Selected on the window is expected to raise GotSelection, which then runs the
        /// full SelectWindow overload.
        /// </summary>
        void SelectWindow(int viewport)
        {
            // viewport must be 0 to 5, otherwise the list index throws.
            Windows[viewport].Selected = true;
        }

        /// <summary>
        /// Re-points SelectedRenderer at the selected window, which rebuilds the item list and the
        /// editors.
        /// </summary>
        void UpdateViewportItems()
        {
            if (this.SelectedWindow != null)
            {
                SetSelectedRenderer(this.SelectedWindow.MiceRenderer);
            }
        }

        void WinRequestMinimizeScreen(object sender, EventArgs e)
        {
            // SetupViewports shows every active window again and gives each its slot back, undoing
            // the full-screen layout.
            this.SetupViewports();
            // Turned off while one window is full screen so a layout change cannot run underneath
            // it.
            this.viewportSelector.Enabled = true;
        }

        /// <summary>
        /// Hides all visible windows except the full-screen one and stretches that one. The
        /// selector is disabled until the window asks to shrink again, which restores the layout
        /// through SetupViewports.
        /// </summary>
        void WinRequestFullScreen(object sender, EventArgs e)
        {
            this.viewportSelector.Enabled = false;

            for (int i = 0; i < 6; i++)
            {
                if (!Windows[i].IsFullScreen && Windows[i].Visible)
                {
                    // Hidden windows keep their state; SetupViewports shows them again when the
                    // full screen window shrinks.
                    Windows[i].Hide();
                }
                else if (Windows[i].IsFullScreen && Windows[i].Visible)
                {
                    Windows[i].SetViewportFull();
                }
            }
        }

        /// <summary>
        /// Re-renders the other locked windows after one renders. Excluding the sender avoids it
        /// re-rendering itself.
        /// </summary>
        void WinRenderEvent(object sender, EventArgs e)
        {
            foreach (VisualizationWindow w in Windows)
            {
                if (w.Locked && sender != w)
                {
                    // Only locked windows follow; an unlocked sender still triggers renders in the
                    // locked ones.
                    w.Render();
                }
            }
        }

        /// <summary>
        /// Slice steps are forwarded only to locked 2D windows. 3D windows have no slice to step.
        /// </summary>
        void WinSliceChangedEvent(object sender, SliceEventArgs e)
        {
            foreach (VisualizationWindow w in Windows)
            {
                if (!w.Is3d && w.Locked && sender != w)
                {
                    // SliceStep moves the window by the same number of slices as the sender, so
                    // locked 2D windows stay the same distance apart.
                    w.SliceStep(e.Delta);
                }
            }
        }

        protected override void OnSizeChanged(EventArgs e)
        {
            // The base call runs first so the control's new size is in place before the windows
            // recompute their viewports.
            base.OnSizeChanged(e);

            foreach (VisualizationWindow win in Windows)
            {
                // Hidden windows are included, so they are already the right size when shown
                // again.
                win.UpdateViewport();
            }
        }


        void trackBar_ValueChanged(object sender, EventArgs e)
        {
            // Setting Value from code also lands here, which is how playback, GetImages,
            // UpdateSelected and the image loaders change the displayed frame.
            SetFrame(this.frameTrackBar.Value);
        }

        /// <summary>
        /// Without "all layers", only the selected item changes frame. With it, every item in the
        /// selected window moves to the frame and the window renders once at the end. Nothing
        /// happens while the track bar is disabled.
        /// </summary>
        void SetFrame(int frame)
        {
            if (!this.playAllLayersButton.Checked && this.frameTrackBar.Enabled && this.SelectedItem != null)
            {
                // Only the selected item moves; the histogram is refreshed because it depends on
                // the frame's data.
                this.SelectedItem.SetFrame(frame);
                this.windowEdit.SetHistogram(this.SelectedItem);

                // Hours, minutes, seconds and hundredths with the separators escaped as literals,
                // for example "00:01:02.50".
                this.timeLabel.Text = this.SelectedItem.CurrentTime.ToString("hh\\:mm\\:ss\\.ff");
            }
            else if (this.playAllLayersButton.Checked && this.frameTrackBar.Enabled && this.SelectedWindow != null)
            {
                // All items move to the frame without rendering, then one Render at the end draws
                // them together instead of once per item.
                this.SelectedWindow.MiceRenderer.SetFrameNoRender(frame);

                if (this.SelectedItem != null)
                {
                    this.windowEdit.SetHistogram(this.SelectedItem);
                    this.timeLabel.Text = this.SelectedItem.CurrentTime.ToString("hh\\:mm\\:ss\\.ff");
                }

                this.SelectedWindow.MiceRenderer.Render();
            }
        }         

        /// <summary>
        /// Values in the range 0.001 to 1,000,000, both ends exclusive, print with three decimals,
        /// for example 12.5 gives "12.500". Others use exponent form, for example 0.0005 gives
        /// "5.000000e-004". Zero is special-cased to "0".
        /// </summary>
        private string FormatNumberString(double n)
        {
            if (n == 0) { return "0"; }

            double nAbs = Math.Abs(n);
            if (nAbs < 1000000 && nAbs > 0.001)
            {
                // Print without exponent
                return n.ToString("0.000");
            }
            else
            {
                // Print with exponent
                return n.ToString("e");
            }
        }

        void viewportSelector_ValueChanged(object sender, EventArgs e)
        {
            this.SetupViewports();
        }

        /// <summary>
        /// Lays out the active windows. Slots 0 to 2 form the top row and slots 3 to 5 the bottom
        /// row, and each row count picks a layout. For example, 1 top and 2 bottom puts the top
        /// window across the upper half and the two bottom windows in quarter slots 2 and 3.
        /// </summary>
        void SetupViewports()
        {
            for (int i = 0; i < 6; i++)
            {
                // First syncs visibility with the selector: inactive windows are hidden and newly
                // active ones shown, and windows already in the right state are not touched.
                if (!viewportSelector.ViewPortActive[i] && Windows[i].Visible)
                {
                    Windows[i].Hide();
                }
                else if (viewportSelector.ViewPortActive[i] && !Windows[i].Visible)
                {
                    Windows[i].Show();
                }
            }

            // With zero or one active window the else branch runs; with zero no window is laid out
            // at all.
            int activeCount = viewportSelector.ViewPortActive.Count(element=> { return element; });

            if (activeCount > 1)
            {
                // Next slot index in the chosen grid; windows take slots in ascending window
                // order.
                int countOnCurrentLoop = 0;
                int top = 0;
                int bottom = 0;

                // Windows 0 to 2 count as the top row and 3 to 5 as the bottom row.
                for (int i = 0; i < 3; i++)
                {
                    if (viewportSelector.ViewPortActive[i])
                    {
                        top++;
                    }
                }

                for (int j = 3; j < 6; j++)
                {
                    if (viewportSelector.ViewPortActive[j])
                    {
                        bottom++;
                    }
                }

                // Every active window is in one row. Three windows use the three-column layout and
                // two use the two-column layout.
                if (top == 0 || bottom == 0)
                {
                    // Three windows in one row go left to right in thirds, in window order.
                    if (activeCount == 3)
                    {
                        for (int i = 0; i < 6; i++)
                        {
                            if (viewportSelector.ViewPortActive[i])
                            {
                                Windows[i].SetViewportLeftRightThreePort(countOnCurrentLoop);
                                countOnCurrentLoop++;
                            }
                        }
                    }
                    else
                    {
                        // activeCount is above one and all windows share a row here, so this
                        // branch handles exactly two, side by side.
                        for (int i = 0; i < 6; i++)
                        {
                            if (viewportSelector.ViewPortActive[i])
                            {
                                Windows[i].SetViewportLeftRight(countOnCurrentLoop);
                                countOnCurrentLoop++;
                            }
                        }
                    }

                } 
                else if (top == 1 && bottom == 1)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportTopBottom(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 1 && bottom == 2)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportTopBottom(0);
                        }
                    }

                    // Quarter slots 2 and 3 are the bottom half of the four-port grid.
                    countOnCurrentLoop = 2;
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportFourPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 1 && bottom == 3)
                {
                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportTopBottom(0);
                        }
                    }

                    // Sixth slots 3 to 5 are the bottom row of the six-port grid.
                    countOnCurrentLoop = 3;
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportSixPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 2 && bottom == 1)
                {
                    // The single bottom window takes the lower half, and the two top windows take
                    // quarter slots 0 and 1, since the counter is still 0.
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportTopBottom(1);
                        }
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportFourPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 2 && bottom == 2)
                {
                    for (int i = 0; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportFourPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 2 && bottom == 3)
                {
                    // Mixed grid: the two top windows take quarter slots 0 and 1 of the four-port
                    // layout, and the three bottom windows take sixth slots 3 to 5.
                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportFourPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }

                    countOnCurrentLoop = 3;
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportSixPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 3 && bottom == 1)
                {
                    // The single bottom window takes the lower half, and the three top windows
                    // take sixth slots 0 to 2.
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportTopBottom(1);
                        }
                    }

                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportSixPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 3 && bottom == 2)
                {
                    // The three top windows take sixth slots 0 to 2, and the two bottom windows
                    // take quarter slots 2 and 3.
                    for (int i = 0; i < 3; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportSixPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }

                    countOnCurrentLoop = 2;
                    for (int i = 3; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportFourPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
                else if (top == 3 && bottom == 3)
                {
                    // All six windows active: each takes its own slot in the six-port grid.
                    for (int i = 0; i < 6; i++)
                    {
                        if (viewportSelector.ViewPortActive[i])
                        {
                            Windows[i].SetViewportSixPort(countOnCurrentLoop);
                            countOnCurrentLoop++;
                        }
                    }
                }
            } 
            else
            {
                // One active window fills the whole panel.
                for (int i = 0; i < 6; i++)
                {
                    if (viewportSelector.ViewPortActive[i])
                    {
                        Windows[i].SetViewportFull();
                    }
                }
            }
        }

        /// <summary>
        /// Loads the focused node's item into every editor. Controls are disabled while their
        /// values are set, so their change handlers skip or do not act on the load itself.
        /// </summary>
        private void UpdateSelected()
        {
            if (this.viewportItemsTreeList.FocusedNode != null)
            {
                // The node Tag holds the RenderItem that UpdateItems stored when building the row.
                this.SelectedItem = (RenderItem)this.viewportItemsTreeList.FocusedNode.Tag;
            }
            else
            {
                this.SelectedItem = null;
            }

            if (this.SelectedItem != null && this.SelectedItem.Item != null)
            {
                this.lockButton.Enabled = false;
                this.minWindowEdit.Enabled = false;
                this.maxWindowEdit.Enabled = false;

                // Eight significant digits in invariant culture, so the text parses back in the
                // window edit handlers.
                this.minWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowLow,8);
                this.maxWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowHigh,8);

                this.colorEdit.SetTransferFunction(this.SelectedItem);
                // Only channel 0's opacity function is loaded into the opacity editor, even for an
                // RGB item.
                this.opacityEdit.SetTransferFunction(this.SelectedItem.Channels[0].OpacityFunction);
                this.windowEdit.SetHistogram(this.SelectedItem);
                this.windowEdit.SetWindow(this.SelectedItem);

                this.lockButton.Enabled = true;
                // If Checked changes, lockButton_CheckedChanged runs, writes WindowLocked back to
                // the item and sets the min and max fields' enabled and read-only states.
                this.lockButton.Checked = this.SelectedItem.WindowLocked;
                // The fields are opened again only for a locked window, since they were disabled
                // above while their text was set.
                if (this.lockButton.Checked)
                {
                    this.minWindowEdit.Enabled = true;
                    this.maxWindowEdit.Enabled = true;
                }

                this.shadeButton.Enabled = false;
                this.shadeButton.Checked = this.SelectedItem.Shade;
                this.shadeButton.Enabled = true;

                this.clipButton.Enabled = false;
                this.clipButton.Checked = this.SelectedItem.EditClip;
                this.clipButton.Enabled = true;

                // interpolationEdit_SelectedIndexChanged acts only when the combo is enabled, so
                // setting the index here does not write back to the item.
                this.interpolationEdit.Enabled = false;
                // Combo indices follow the designer item order: 0 Linear, 1 Cubic, 2 Nearest.
                if (this.SelectedItem.SliceInterpolation == Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Linear)
                {
                    this.interpolationEdit.SelectedIndex = 0;
                }
                if (this.SelectedItem.SliceInterpolation == Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Cubic)
                {
                    this.interpolationEdit.SelectedIndex = 1;
                }
                if (this.SelectedItem.SliceInterpolation == Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Nearest)
                {
                    this.interpolationEdit.SelectedIndex = 2;
                }
                this.interpolationEdit.Enabled = true;

                // Resets the paint tools for the kind of item now selected.
                this.EnablePaint();

                // Frames are 0-based with labels 1..N, so 12 frames gives a maximum of 11 with
                // labels "1" and "12". TickFrequency is Maximum/20 using integer division, which
                // is 0 below 20 frames.
                if (this.SelectedItem.NumberOfFrames > 1)
                {
                    this.frameTrackBar.Properties.Maximum = this.SelectedItem.NumberOfFrames - 1;
                    this.frameTrackBar.Properties.Minimum = 0;
                    this.frameTrackBar.Properties.Labels.Clear();
                    this.frameTrackBar.Properties.Labels.Add(new TrackBarLabel("1", 0));
                    this.frameTrackBar.Properties.Labels.Add(new TrackBarLabel(this.SelectedItem.NumberOfFrames.ToString(), this.SelectedItem.NumberOfFrames - 1));
                    // Setting Value runs SetFrame, which re-applies the current frame and
                    // refreshes the histogram.
                    this.frameTrackBar.Value = this.SelectedItem.CurrentFrame;
                    // For example, 100 frames give a maximum of 99 and a tick every 4 frames.
                    this.frameTrackBar.Properties.TickFrequency = this.frameTrackBar.Properties.Maximum / 20;

                    this.timeLabel.Text = this.SelectedItem.CurrentTime.ToString("hh\\:mm\\:ss\\.ff");

                    this.frameTrackBar.Enabled = true;
                }
                else
                {
                    // Single-frame items get a disabled placeholder range of 1 to 10 so the bar
                    // still draws. SetFrame ignores it because the bar is disabled.
                    this.frameTrackBar.Enabled = false;

                    this.frameTrackBar.Properties.Maximum = 10;
                    this.frameTrackBar.Properties.Minimum = 1;
                    this.frameTrackBar.Properties.Labels.Clear();
                    this.frameTrackBar.Properties.Labels.Add(new TrackBarLabel("1", 1));
                    this.frameTrackBar.Properties.Labels.Add(new TrackBarLabel("10", 10));
                    this.frameTrackBar.Value = 1;

                    this.timeLabel.Text = "00:00:00.00";
                }
            }
            else
            {
                // With no usable item the editors fall back to a 0 to 1 window, the same as the
                // designer defaults.
                this.windowEdit.Reset();
                this.minWindowEdit.EditValue = 0;
                this.maxWindowEdit.EditValue = 1;

                this.EnablePaint();
            }
        }    

        /// <summary>
        /// ROIs can be brushed, erased and interpolated. Plain images allow only the region-grow
        /// fill. All tools are unchecked so a previous item's mode does not carry over.
        /// </summary>
        void EnablePaint()
        {
            if (SelectedItem != null)
            {
                if (this.SelectedItem.IsRoi)
                {
                    // Unchecking raises each tool's CheckedChanged handler, which calls
                    // UpdatePaintMode; the explicit call below still runs when nothing changed.
                    this.paintErase.Checked = false;
                    this.paintRoundBrush.Checked = false;

                    this.paintErase.Enabled = true;
                    this.paintRoundBrush.Enabled = true;
                    // Region grow is disabled for ROIs and is the only tool enabled for plain
                    // images.
                    this.paintFillRegionGrow.Enabled = false;
                    this.paintFillRegionGrow.Checked = false;
                    this.interpolateButton.Enabled = true;

                    UpdatePaintMode();
                }
                else
                {
                    this.paintErase.Checked = false;
                    this.paintRoundBrush.Checked = false;

                    this.paintErase.Enabled = false;
                    this.paintRoundBrush.Enabled = false;
                    this.interpolateButton.Enabled = false;

                    this.paintFillRegionGrow.Enabled = true;
                    UpdatePaintMode();
                }
            }
            else
            {
                // With no item every tool is disabled, but their checked state is left as it is.
                this.paintErase.Enabled = false;
                this.paintRoundBrush.Enabled = false;
                this.paintFillRegionGrow.Enabled = false;
                this.interpolateButton.Enabled = false;

                UpdatePaintMode();
            }
        }
        
        void windowEdit_ValueChanged(object sender, EventArgs e)
        {
            // Fires as the window level is dragged; it rebuilds the colour and opacity functions
            // for the new range and stores the range on the item.
            if (this.SelectedItem != null)
            {
                // The non-short-circuit & checks all three channels. All three present means an
                // RGB item, whose channels share one window. Otherwise only channel 0 is updated.
                if (this.SelectedItem.Channels[0].Item != null &
                    this.SelectedItem.Channels[1].Item != null &
                    this.SelectedItem.Channels[2].Item != null)
                {
                    // Set the color/white transfer function
                    this.SelectedItem.SetColorAndOpacityTransferFunction(this.colorEdit.GetUpdatedWindow(this.windowEdit.WindowLow, this.windowEdit.WindowHigh),
                        this.opacityEdit.UpdateWindow(this.windowEdit.WindowLow, this.windowEdit.WindowHigh));
                }
                else
                {
                    // This is the main frame buffer
                    this.SelectedItem.SetColorAndOpacityTransferFunction(0, this.colorEdit.GetUpdatedWindow(this.windowEdit.WindowLow, this.windowEdit.WindowHigh),
                        this.opacityEdit.UpdateWindow(this.windowEdit.WindowLow, this.windowEdit.WindowHigh));
                }

                // The range is stored after the transfer functions are rebuilt, so the item keeps
                // the window matching what is shown.
                this.SelectedItem.WindowHigh = this.windowEdit.WindowHigh;
                this.SelectedItem.WindowLow = this.windowEdit.WindowLow;

                // Writing the text fires the field handlers, but they act only while the fields
                // are enabled, which is only when the window is locked.
                this.minWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowLow, 8);
                this.maxWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowHigh, 8);
            }
        }

        /// <summary>
        /// Invariant culture keeps "." as the decimal separator so the text parses back with
        /// double.Parse in the edit handlers. G8 keeps 8 significant digits.
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), CultureInfo.InvariantCulture);
        }

        void colorEdit_ValueChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // Main color
                this.SelectedItem.SetColorTransferFunction(0, this.colorEdit.GetTransferFunction());

                // Update other windows if the Roi has the same name
                if (this.SelectedItem.IsRoi && this.SelectedWindow.Locked)
                {
                    foreach (VisualizationWindow win in this.Windows)
                    {
                        if (this.SelectedWindow != win && win.Locked)
                        {
                            // Looks up the render item by its VisualizationItem, which matches the
                            // instance AddRoi offered to the locked windows.
                            RenderItem item = win.GetRenderItem(this.SelectedItem.Item);

                            if (item != null)
                            {
                                item.SetColorTransferFunction(0, this.colorEdit.GetTransferFunction());
                            }
                        }
                    }
                }  
            }
        }

        void opacityEdit_ValueChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // Main opacity
                this.SelectedItem.SetOpacityTransferFunction(0, this.opacityEdit.GetTransferFunction());
            }
        }
            

        void VisualizerIOReady(object sender, EventArgs e)
        {
            NodeIO item = (NodeIO)sender;
        }


        // returns all the renderers of the VisualWindows
        internal List<MiceRenderer> GetAllRenderers()
        {
            // One renderer per window in window order, including renderers of hidden windows.
            var renderers = new List<MiceRenderer>();

            foreach (VisualizationWindow win in this.Windows)
            {
                renderers.Add(win.MiceRenderer);
            }
            return renderers;
        }

        void shadeButtonCheckedChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // The gloss slider shows the item's stored specular value scaled to 0 to 100, for
                // example 0.2 gives 20.
                this.glossControl.Enabled = false;

                // The gloss slider is disabled while it is set so the value load does not fire
                // glossControlEditValueChanged.
                this.glossControl.Value = (int)(this.SelectedItem.Specular * 100);
                // Gloss can be changed only while shading is on.
                this.glossControl.Enabled = this.shadeButton.Checked;
                this.SelectedItem.Shade = this.shadeButton.Checked;

                this.SelectedItem.Render();
            }
        }

        void glossControlEditValueChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // A slider of 0..100 maps to specular power 1..51 and specular 0..1. For example,
                // 20 gives power 11 and specular 0.2.
                this.SelectedItem.SpecularPower = (this.glossControl.Value / 2) + 1;
                this.SelectedItem.Specular = this.glossControl.Value / 100.0;

                this.SelectedItem.Render();
            }
        }

        void clipButtonCheckedChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // Turns interactive clip editing on or off for the selected item only.
                this.SelectedItem.EditClip = this.clipButton.Checked;
                this.SelectedItem.Render();
            }
        }

        void resetClipButtonClick(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // Removes any clipping on the item and renders it again.
                this.SelectedItem.ResetClipping();
                this.SelectedItem.Render();
            }
        }

        void playbackTimer_Tick(object sender, EventArgs e)
        {
            // Each tick advances one step; the interval comes from fpsEdit.
            Play();
        }

        // Gets the images
        public List<Bitmap> GetImages()
        {
            // Returns one bitmap per frame, one per slice, or a single bitmap of the current view;
            // with no selected window it is empty.
            List<Bitmap> result = new List<Bitmap>();

            if (SelectedWindow != null)
            {
                // In frame mode, steps through every frame, grabs one bitmap each, then restores
                // the frame that was showing.
                if (frameTrackBar.Enabled && !playSlicesButton.Checked)
                {
                    // Getting 4D images
                    int oldFrame = frameTrackBar.Value;

                    for (int i = 0; i <= frameTrackBar.Properties.Maximum; i++)
                    {
                        // Setting Value runs SetFrame through ValueChanged, so the grab sees the
                        // new frame; with "all layers" checked every item in the window moves.
                        frameTrackBar.Value = i;
                        result.Add(SelectedWindow.GetBitmapCurrentFrame());
                    }

                    frameTrackBar.Value = oldFrame;
                }
                else if (playSlicesButton.Checked)
                {
                    int oldSlice = this.SelectedWindow.MiceRenderer.CurrentSlice;
                    // Slice mode grabs from the first slice up to the last. The original slice is
                    // stored in oldSlice but not restored, so the view stays on the last slice.
                    SelectedWindow.SetFirstSlice();

                    // The first slice is grabbed before the loop, so a window already at its last
                    // slice still yields one bitmap.
                    result.Add(SelectedWindow.GetBitmapCurrentFrame());
                    while(!SelectedWindow.AtSliceMax)
                    {
                        SelectedWindow.SliceUpLoop();
                        result.Add(SelectedWindow.GetBitmapCurrentFrame());
                    }
                }
                else
                {
                    // Neither frames nor slices to step through: a single bitmap of what is shown
                    // now.
                    result.Add(SelectedWindow.GetBitmapCurrentFrame());
                }
            }

            return result;
        }


        // Handle process command event
        internal void ProcessNodeEvent(Node sender, NodeEventArgs e)
        {
            // Only Visualizer commands are handled, and senders are matched by exact type, so
            // other node types do nothing here.
            if (e.Command == NodeEventArgs.NodeEventCommand.Visualizer)
            {
                if (sender.GetType() == typeof(NodeImageVisualize))
                {
                    // The node is cloned so later edits to the sender cannot change port, layer or
                    // lock while the UI-thread calls run.
                    NodeImageVisualize node = (sender.Clone() as NodeImageVisualize);
                    // Parameters[0] is the image and Parameters[1] its visualization settings; the
                    // settings are cloned so the item does not share them with the node.
                    VisualizationItem item = new VisualizationItem(e.Parameters.First() as Image4D);

                    item.DefaultVisualizationSettings = (VisualizationSettings)(e.Parameters[1] as VisualizationSettings).Clone();

                    // Ports are 1-based, from 1 to 6, mapped onto Windows[0..5]. Any other value
                    // is ignored silently. Layers are also 1-based.
                    if (node.Port > 0 & node.Port < 7)
                    {
                        VisualizationWindow targetWindow = Windows[node.Port - 1];

                        // evoke visualizer in the user interface thread
                        this.Invoke(new Action(() => targetWindow.SetItem(item, node.Layer - 1)));
                        // Settings frames are 1-based and the track bar is 0-based, so frame 3 in
                        // the settings becomes track bar value 2.
                        this.Invoke(new Action(() => this.frameTrackBar.Value = item.DefaultVisualizationSettings.Frame - 1));

                        this.Invoke(new Action(() => targetWindow.Locked = node.Lock));
                    }
                }
                else if (sender.GetType() == typeof(NodeImageVisualizeRGB))
                {
                    NodeImageVisualizeRGB node = (sender.Clone() as NodeImageVisualizeRGB);

                    // All three colour channels use the red settings' window and the red settings,
                    // so they share one range and frame.
                    double min = node.vSettingsR.WindowMin;
                    double max = node.vSettingsR.WindowMax;

                    // generating a list of visualization items, one item for each fram buffer in the RGB-data
                    var itemR = new VisualizationItem(e.Parameters[0] as Image4D, min, max);
                    var itemG = new VisualizationItem(e.Parameters[1] as Image4D, min, max);
                    var itemB = new VisualizationItem(e.Parameters[2] as Image4D, min, max);

                    itemR.DefaultVisualizationSettings = (VisualizationSettings)node.vSettingsR.Clone();
                    itemG.DefaultVisualizationSettings = (VisualizationSettings)node.vSettingsR.Clone();
                    itemB.DefaultVisualizationSettings = (VisualizationSettings)node.vSettingsR.Clone();

                    if (node.Port > 0 & node.Port < 7)
                    {
                        VisualizationWindow targetWindow = Windows[node.Port - 1];

                        // evoke visualizer in the user interface thread
                        this.Invoke(new Action(() => targetWindow.SetItems(new List<VisualizationItem> { itemR, itemG, itemB }, node.Layer - 1)));

                        this.Invoke(new Action(() => this.frameTrackBar.Value = itemR.DefaultVisualizationSettings.Frame - 1));

                        this.Invoke(new Action(() => targetWindow.Locked = node.Lock));
                    }
                }
            }
        }


        // used by the APO-file to visualize images
        internal void AddImage(Image4D image, int port)
        {
            // Ports outside 1 to 6 do nothing and show no message.
            if (port > 0 & port < 7)
            {
                VisualizationWindow targetWindow = Windows[port - 1];

                try
                {
                    // GetItems runs on the calling thread inside the try, so its failures, and
                    // exceptions from the Invoke calls, all end in the same message.
                    var items = VisualizationItem.GetItems(image);

                    // evoke visualizer in the user interface thread
                    this.Invoke(new Action(() => targetWindow.AddItems(items)));

                    // items.First() throws on an empty list, which the catch also turns into the
                    // error message.
                    this.Invoke(new Action(() => this.frameTrackBar.Value = items.First().DefaultVisualizationSettings.Frame - 1));
                }
                catch
                {
                    Dialog.Message("Error", "Could not visualize image, please make sure the image does not contain complex, NaN or Inf.");
                }
            }
        }

        // used by the APO-file to visualize images
        internal void AddImage(Image4D image, int port, int layer)
        {
            // Same as the other overload, but the items replace the given 1-based layer instead of
            // being added.
            if (port > 0 & port < 7)
            {
                VisualizationWindow targetWindow = Windows[port - 1];

                try
                {
                    var items = VisualizationItem.GetItems(image);

                    // evoke visualizer in the user interface thread
                    this.Invoke(new Action(() => targetWindow.SetItems(items, layer - 1)));

                    this.Invoke(new Action(() => this.frameTrackBar.Value = items.First().DefaultVisualizationSettings.Frame - 1));
                }
                catch
                {
                    Dialog.Message("Error", "Could not visualize image, please make sure the image does not contain complex, NaN or Inf.");
                }
            }
        }

        // Clears the visualizer port
        internal void Clear(int port)
        {
            if (port > 0 & port < 7)
            {
                // Ports outside 1 to 6 are ignored.
                Windows[port - 1].ClearItems();
            }
        }

        /// <summary>
        /// With ping-pong on, the direction flips at either end. Otherwise it follows
        /// reversePlayDirection and wraps round.
        /// </summary>
        void Play()
        {
            if (!playPingPongButton.Checked)
            {
                if (!reversePlayDirection)
                {
                    PlayForward();
                }
                else if (reversePlayDirection)
                {
                    PlayBackward();
                }
            }
            else
            {
                // PingPongButton is checked

                // determining direction (UP/DOWN)
                if (!playSlicesButton.Checked)
                {
                    // timeframe counter
                    if (frameTrackBar.Properties.Maximum == frameTrackBar.Value)
                    {
                        reversePlayDirection = true;
                    }
                    else if (frameTrackBar.Value == 0)
                    {
                        reversePlayDirection = false;
                    }
                }
                else if (playSlicesButton.Checked && SelectedWindow != null)
                {
                    // slicing counter
                    if (SelectedWindow.AtSliceMax)
                    {
                        reversePlayDirection = true;
                    }
                    else if (SelectedWindow.AtSliceMin)
                    {
                        reversePlayDirection = false;
                    }
                }


                if (!reversePlayDirection)
                {
                    PlayForward();
                }
                else
                {
                    PlayBackward();
                }
            }
        }

        /// <summary>
        /// At the last frame, playback wraps to 0.
        /// </summary>
        void PlayForward()
        {
            // Frame playback needs an enabled frame bar with slice mode off; slice playback needs
            // slice mode on and a selected window; otherwise the tick does nothing.
            if (frameTrackBar.Enabled && !playSlicesButton.Checked)
            {
                if (frameTrackBar.Properties.Maximum > frameTrackBar.Value)
                {
                    // Each step goes through ValueChanged into SetFrame, which renders the new
                    // frame.
                    frameTrackBar.Value++;
                }
                else if (frameTrackBar.Properties.Maximum == frameTrackBar.Value)
                {
                    frameTrackBar.Value = 0;
                }
            }
            else if (playSlicesButton.Checked && SelectedWindow != null)
            {
                SelectedWindow.SliceUpLoop();
            }
        }

        /// <summary>
        /// At frame 0, playback wraps to the last frame.
        /// </summary>
        void PlayBackward()
        {
            if (frameTrackBar.Enabled && !playSlicesButton.Checked)
            {
                if (frameTrackBar.Value > 0)
                {
                    // Mirrors PlayForward: one frame down, with a wrap from 0 to the top.
                    frameTrackBar.Value--;
                }
                else
                {
                    frameTrackBar.Value = frameTrackBar.Properties.Maximum;
                }
            }
            else if (playSlicesButton.Checked && SelectedWindow != null)
            {
                // Steps the selected window one slice down.
                SelectedWindow.SliceDownLoop();
            }
        }

        void playButton_CheckedChanged(object sender, EventArgs e)
        {
            // With no frames to play, turning on play switches to slice playback.
            if (this.playButton.Checked && !frameTrackBar.Enabled)
            {
                // Frame mode is not possible for a single-frame item, so slice mode is switched on
                // and the timer then steps slices.
                playSlicesButton.Checked = true;
            }

            // The timer follows the play button; unchecking stops playback where it is.
            this.playbackTimer.Enabled = this.playButton.Checked;
        }

        void fpsEdit_EditValueChanged(object sender, EventArgs e)
        {
            // A zero or negative FPS is treated as 0.001, giving a 1,000,000 ms interval, so the
            // timer never gets a zero interval. For example, 10 FPS gives 100 ms.
            double fps = 0.001;

            if (this.fpsEdit.Value > 0)
            {
                fps = (double)this.fpsEdit.Value;
            }

            // The designer caps FPS at 60, which gives (int)(1000 / 60) = 16 ms.
            this.playbackTimer.Interval = (int)(1000.0 / fps);
        }

        void playReverseButton_CheckedChanged(object sender, EventArgs e)
        {
            // Also used by Play outside ping-pong mode; the next tick already follows the new
            // direction.
            reversePlayDirection = playReverseButton.Checked;
        }

        /// <summary>
        /// Leaving ping-pong restores the direction chosen by the reverse button, because ping-pong
        /// may have flipped it.
        /// </summary>
        void playPingPongButton_CheckedChanged(object sender, EventArgs e)
        {
            if (!playPingPongButton.Checked)
            {
                reversePlayDirection = playReverseButton.Checked;
            }
        }

        /// <summary>
        /// Locking freezes the histogram window editor and opens the typed min and max fields.
        /// Unlocking re-applies the window from the editor.
        /// </summary>
        void lockButton_CheckedChanged(object sender, EventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // The lock state is stored on the item, so UpdateSelected can restore it when the
                // item is selected again.
                this.SelectedItem.WindowLocked = lockButton.Checked;
            }

            // ReadOnly and Enabled both follow the lock, so the fields accept typing only while
            // locked.
            this.minWindowEdit.ReadOnly = !lockButton.Checked;
            this.maxWindowEdit.ReadOnly = !lockButton.Checked;

            this.minWindowEdit.Enabled = lockButton.Checked;
            this.maxWindowEdit.Enabled = lockButton.Checked;

            this.windowEdit.Enabled = !lockButton.Checked;
            if (windowEdit.Enabled)
            {
                windowEdit.UpdateValue();
            }
        }


        /// <summary>
        /// Runs for each edit of the min field, but only while it is enabled, which means only
        /// while the window is locked.
        /// </summary>
        void minWindowEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (this.minWindowEdit.Enabled)
            {
                // Both fields are parsed on every change. A lower bound that is not below the
                // upper one is not applied and the field is reset to the stored low value. Text
                // that is not a number throws from double.Parse.
                double lo = double.Parse(this.minWindowEdit.EditValue.ToString());
                double hi = double.Parse(this.maxWindowEdit.EditValue.ToString());

                if (lo < hi && this.SelectedItem != null)
                {
                    // All three channels present means an RGB item, which gets one shared window;
                    // otherwise only channel 0 changes.
                    if (this.SelectedItem.Channels[0].Item != null &
                        this.SelectedItem.Channels[1].Item != null &
                        this.SelectedItem.Channels[2].Item != null)
                    {
                        this.SelectedItem.SetColorAndOpacityTransferFunction(this.colorEdit.GetUpdatedWindow(lo, hi),
                            this.opacityEdit.UpdateWindow(lo, hi));
                    }
                    else
                    {
                        this.SelectedItem.SetColorAndOpacityTransferFunction(0, this.colorEdit.GetUpdatedWindow(lo, hi),
                            this.opacityEdit.UpdateWindow(lo, hi));
                    }

                    // Both bounds are stored, since either field may have been edited since the
                    // last valid pair.
                    this.SelectedItem.WindowHigh = hi;
                    this.SelectedItem.WindowLow = lo;
                }
                else
                {
                    if (this.SelectedItem != null)
                    {
                        this.minWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowLow, 8);
                    }
                }
            }
        }



        // public functons
        public void SetSelectedRenderer(MiceRenderer renderer)
        {
            // Every window switch and item change passes here, so the list always follows the
            // renderer.
            this.SelectedRenderer = renderer;
            this.UpdateItems();
        }

        /// <summary>
        /// Rebuilds the item list from the selected renderer, skipping entries with no item. It
        /// stores each node back on its render item so later renames can update the title.
        /// </summary>
        public void UpdateItems(RenderItem selectItem = null)
        {
            // BeginUpdate and EndUpdate batch the rebuild into one redraw of the tree.
            this.viewportItemsTreeList.BeginUpdate();
            this.viewportItemsTreeList.ClearNodes();

            // SelectedRenderer must be set; the rebuild reads its render items in their current
            // order.
            foreach (RenderItem item in this.SelectedRenderer.RenderItems)
            {
                if (item.Item != null)
                {
                    TreeListNode node = this.viewportItemsTreeList.AppendNode(null, null);
                    node.Tag = item;

                    node.SetValue("title", item.Item.Image4DName);
                    // The layer is shown 1-based, so renderer layer 0 appears as 1; the layer
                    // column sorts descending, so the highest layer is listed first.
                    node.SetValue("layer", item.Layer + 1);

                    // The node is kept on the render item so a rename can update its title cell
                    // without a rebuild.
                    item.Node = node;

                    if (!item.Visible)
                    {
                        // State image 4 is the hidden-item icon, restored here because nodes are
                        // new after each rebuild.
                        node.StateImageIndex = 4;
                    }
                }
            }

            // When no items are left, the renderer and slice control are cleared so the last image
            // does not linger.
            if (this.viewportItemsTreeList.Nodes.Count == 0)
            {
                // Also runs when the renderer still holds render items but every one of them has
                // no item.
                this.SelectedRenderer.Clear();
                this.SelectedWindow.ClearSliceControl();
            }

            this.viewportItemsTreeList.EndUpdate();

            // Make sure the correct tree-item is selected
            if (selectItem != null)
            {
                if (this.viewportItemsTreeList.Selection.Count > 0)
                {
                    this.viewportItemsTreeList.UnselectNode(this.viewportItemsTreeList.Selection.First());
                }
                // Focusing the node raises FocusedNodeChanged, which runs UpdateSelected.
                // UpdateSelected is also called again below.
                foreach (TreeListNode node in this.viewportItemsTreeList.Nodes)
                {
                    if (node.Tag == selectItem)
                    {
                        this.viewportItemsTreeList.FocusedNode = node;
                    }
                }
            }

            // Updating colormap etc.
            this.UpdateSelected();
            // Renders once at the end so layer, visibility or removal changes show immediately.
            this.SelectedRenderer.Render();
        }
        
        private void maxWindowEdit_EditValueChanged(object sender, EventArgs e)
        {
            // Mirror of the min field handler: an upper bound not above the lower one resets this
            // field to the stored high value.
            if (this.maxWindowEdit.Enabled)
            {
                double lo = double.Parse(minWindowEdit.EditValue.ToString());
                double hi = double.Parse(maxWindowEdit.EditValue.ToString());

                if (lo < hi && this.SelectedItem != null)
                {
                    if (this.SelectedItem.Channels[0].Item != null & 
                        this.SelectedItem.Channels[1].Item != null & 
                        this.SelectedItem.Channels[2].Item != null)
                    {
                        this.SelectedItem.SetColorAndOpacityTransferFunction(this.colorEdit.GetUpdatedWindow(lo, hi),
                            this.opacityEdit.UpdateWindow(lo, hi));
                    }
                    else
                    {
                        this.SelectedItem.SetColorAndOpacityTransferFunction(0, this.colorEdit.GetUpdatedWindow(lo, hi),
                            this.opacityEdit.UpdateWindow(lo, hi));
                    }

                    this.SelectedItem.WindowHigh = hi;
                    this.SelectedItem.WindowLow = lo;
                }
                else
                {
                    if (this.SelectedItem != null)
                    {
                        this.maxWindowEdit.Text = FormatNumberString(this.SelectedItem.WindowHigh, 8);
                    }
                }
            }
        }

        void interpolationEdit_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Indices follow the combo's item order: 0 Linear, 1 Cubic, 2 Nearest. The Enabled
            // check skips changes made while UpdateSelected loads the combo.
            if (this.interpolationEdit.Enabled && this.SelectedItem != null)
            {
                if (this.interpolationEdit.SelectedIndex == 0)
                {
                    this.SelectedItem.SliceInterpolation = Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Linear;
                }
                if (this.interpolationEdit.SelectedIndex == 1)
                {
                    this.SelectedItem.SliceInterpolation = Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Cubic;
                }
                if (this.interpolationEdit.SelectedIndex == 2)
                {
                    this.SelectedItem.SliceInterpolation = Mice.Controls.Visualization.RenderItem.SliceInterpolationType.Nearest;
                }
            }
        }

        private void viewportItemsTreeList_FocusedNodeChanged(object sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e)
        {
            // Every focus change, from the user or from UpdateItems, reloads all editors for the
            // newly focused item.
            this.UpdateSelected();
        }

        /// <summary>
        /// Draws ROI rows with their colour swatch and hides the edit button for ROIs. Hidden
        /// items, state image 4, keep the crossed-eye icon.
        /// </summary>
        private void viewportItemsTreeList_CustomDrawNodeCell(object sender, DevExpress.XtraTreeList.CustomDrawNodeCellEventArgs e)
        {
            if (e.Column.FieldName == "buttons" && e.Node.Tag != null)
            {
                if (((RenderItem)e.Node.Tag).IsRoi && e.EditViewInfo.GetType() == typeof(ButtonEditViewInfo))
                {
                    var info = e.EditViewInfo as ButtonEditViewInfo;
                    // The editor has five buttons. Index 1 is the "edit" button, which would make
                    // a new ROI, so an ROI row drops it. The count check stops a second removal
                    // from the same view info.
                    if (info.RightButtons.Count == 5)
                    {
                        info.RightButtons.RemoveAt(1);
                    }
                }
            }
            else if (e.Column.FieldName == "title" && e.Node.Tag != null)
            {
                RenderItem item = ((RenderItem)e.Node.Tag);

                // Rows showing the hidden-item icon keep it, so hidden ROIs show no colour swatch.
                if (e.Node.StateImageIndex != 4)
                {
                    if (item.IsRoi && e.Node.StateImageIndex != 4)
                    {
                        Color c = item.GetROIColor();

                        // Colours are added lazily during drawing, so an ROI's swatch exists only
                        // after its row is first painted.
                        if (!this.roiColors.ContainsKey(c))
                        {
                            this.AddRoiColor(c);
                        }

                        // The state image is set during drawing, so an ROI's swatch follows its
                        // current colour on each paint.
                        e.Node.StateImageIndex = this.roiColors[c];
                    }
                    else
                    {
                        // Visible non-ROI rows show no state icon.
                        e.Node.StateImageIndex = -1;
                    }
                }
            }
        }

        void paintRoundBrush_CheckedChanged(object sender, EventArgs e)
        {
            if (this.paintRoundBrush.Checked)
            {
                // Unchecking the other tools raises their handlers too, each calling
                // UpdatePaintMode; the last call sees the final combination.
                this.paintErase.Checked = false;
                this.paintFillRegionGrow.Checked = false;
                this.paintSpline.Checked = false;
            }

            this.UpdatePaintMode();
        }

        void paintErase_CheckedChanged(object sender, EventArgs e)
        {
            if (this.paintErase.Checked)
            {
                this.paintRoundBrush.Checked = false;
                this.paintFillRegionGrow.Checked = false;
                this.paintSpline.Checked = false;
            }

            this.UpdatePaintMode();
        }

        void paintFillRegionGrow_CheckedChanged(object sender, EventArgs e)
        {
            if (this.paintFillRegionGrow.Checked)
            {
                this.paintRoundBrush.Checked = false;
                this.paintErase.Checked = false;
                this.paintSpline.Checked = false;
            }

            this.UpdatePaintMode();
        }

        void paintSpline_CheckedChanged(object sender, EventArgs e)
        {
            if (this.paintSpline.Checked)
            {
                this.paintRoundBrush.Checked = false;
                this.paintErase.Checked = false;
                this.paintFillRegionGrow.Checked = false;
            }

            this.UpdatePaintMode();
        }

        /// <summary>
        /// Exactly one paint mode is active at a time; the CheckedChanged handlers uncheck the
        /// others. When a SelectedItem exists, the brush radius is half the spin-edit diameter, so
        /// 10 mm gives a 5 mm radius.
        /// </summary>
        void UpdatePaintMode()
        {
            if (SelectedRenderer != null)
            {
                if (this.paintRoundBrush.Checked)
                {
                    // Each mode is written to the window first and then passed to the renderer
                    // with PaintOn.
                    this.SelectedWindow.PaintMode = VisualizationWindow.VisualizationPaintMode.Brush;

                    if (this.SelectedWindow != null && this.SelectedItem != null)
                    {
                        // Half the spin-edit value is the radius, so the field is a diameter in
                        // millimetres.
                        this.SelectedWindow.SetCircularBrush(this.SelectedItem, (double)this.brushSizeSpinEdit.Value / 2.0);
                    }

                    this.SelectedRenderer.PaintOn(this.SelectedWindow.PaintMode);
                }
                else if (this.paintSpline.Checked)
                {
                    this.SelectedWindow.PaintMode = VisualizationWindow.VisualizationPaintMode.Spline;

                    if (this.SelectedWindow != null && this.SelectedItem != null)
                    {
                        // The spline tool takes the target item but no brush size.
                        this.SelectedWindow.SetSplineBrush(this.SelectedItem);
                    }

                    this.SelectedRenderer.PaintOn(this.SelectedWindow.PaintMode);
                }
                else if (this.paintFillRegionGrow.Checked)
                {
                    this.SelectedWindow.PaintMode = VisualizationWindow.VisualizationPaintMode.RegionGrow;
                    
                    // Region grow also receives the circular brush at the current radius.
                    if (this.SelectedWindow != null && this.SelectedItem != null)
                    {
                        this.SelectedWindow.SetCircularBrush(this.SelectedItem, (double)this.brushSizeSpinEdit.Value / 2.0);
                    }

                    this.SelectedRenderer.PaintOn(this.SelectedWindow.PaintMode);
                }
                else if (this.paintErase.Checked)
                {
                    this.SelectedWindow.PaintMode = VisualizationWindow.VisualizationPaintMode.Erase;

                    if (this.SelectedWindow != null && this.SelectedItem != null)
                    {
                        this.SelectedWindow.SetCircularBrush(this.SelectedItem, (double)this.brushSizeSpinEdit.Value / 2.0);
                    }

                    this.SelectedRenderer.PaintOn(this.SelectedWindow.PaintMode);
                }
                else
                {
                    this.SelectedWindow.PaintMode = VisualizationWindow.VisualizationPaintMode.None;
                    // No tool checked: the window's mode is cleared and the renderer stops
                    // painting.
                    this.SelectedRenderer.PaintOff();
                }
            }
        }

        private void brushSizeSpinEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (this.SelectedWindow != null && this.SelectedItem != null)
            {
                // Applies the new radius at once and renders, so the change is visible without a
                // paint stroke.
                this.SelectedWindow.SetCircularBrush(this.SelectedItem, (double)this.brushSizeSpinEdit.Value / 2.0);
                this.SelectedWindow.Render();
            }
        }

        /// <summary>
        /// Dragging an ROI hands every process panel a mask-definition node. Dragging an image
        /// hands them a visualize node that carries its current window, colours, frame, port and
        /// lock. With nothing selected, dragging is cancelled.
        /// </summary>
        private void viewportItemsTreeList_BeforeDragNode(object sender, DevExpress.XtraTreeList.BeforeDragNodeEventArgs e)
        {
            if (this.SelectedItem != null)
            {
                // An ROI is handed over as a mask definition carrying the item and its current
                // name.
                if (this.SelectedItem.IsRoi)
                {
                    List<Node> nodes = new List<Node>();

                    NodeMaskROIDefinition n = new NodeMaskROIDefinition();
                    n.VItem = this.SelectedItem.Item;
                    n.ROIName = this.SelectedItem.Item.Image4DName;
                    nodes.Add(n);

                    foreach (MiceProcessControl c in this.MicePanels)
                    {
                        // Every panel gets the same list, so whichever panel takes the drop sees
                        // the same node.
                        c.DragNodes = nodes;
                    }
                }
                else
                {
                    // this node will be dragged to the process control
                    List<Node> nodes = new List<Node>();
                    NodeImageVisualize n = new NodeImageVisualize();
                    n.VSettings.WindowMax = this.SelectedItem.WindowHigh;
                    n.VSettings.WindowMin = this.SelectedItem.WindowLow;
                    // Only channel 0's colour and opacity functions go into the settings, so an
                    // RGB item is handed over as its first channel.
                    n.VSettings.ColorMap = new ColorMap("Map", this.SelectedItem.Channels[0].ColorTFunction);
                    n.VSettings.OpacityFunction = (OpacityFunction)this.SelectedItem.Channels[0].OpacityFunction.Clone();
                    n.VSettings.Interpolation = this.SelectedItem.SliceInterpolation;

                    // The item's frame is 0-based while settings frames are 1-based, as
                    // ProcessNodeEvent expects.
                    n.VSettings.Frame = this.SelectedItem.CurrentFrame + 1;
                    // The window's list index plus one gives the 1-based port, 1 to 6, that
                    // ProcessNodeEvent maps back to a window.
                    n.Port = this.Windows.IndexOf(this.SelectedWindow) + 1;
                    // Column 0 is the layer column, which already holds the 1-based layer number.
                    n.Layer = (int)this.viewportItemsTreeList.FocusedNode.GetValue(0);
                    n.Lock = this.SelectedWindow.Locked;
                    n.FRWin = false;

                    nodes.Add(n);
                    foreach (MiceProcessControl c in this.MicePanels)
                    {
                        c.DragNodes = nodes;
                    }
                }
            }
            else
            {
                e.CanDrag = false;
            }
        }

        private void viewportItemsTreeList_MouseUp(object sender, MouseEventArgs e)
        {
            // The menu opens only for a plain right click with no modifier keys, while the tree is
            // not dragging or editing, and with an item selected.
            if (e.Button == MouseButtons.Right && ModifierKeys == Keys.None && this.viewportItemsTreeList.State == DevExpress.XtraTreeList.TreeListState.Regular && this.SelectedItem != null)
            {
                // ROI rows get rename, export and statistics; image rows get only the conversion
                // to an ROI.
                this.exportRoiButton.Enabled = this.SelectedItem.IsRoi;
                this.renameItemButton.Enabled = this.SelectedItem.IsRoi;
                this.quickExportMenu.Enabled = this.SelectedItem.IsRoi;
                this.convertToRoiButton.Enabled = !this.SelectedItem.IsRoi;
                this.roiStatisticsButton.Enabled = this.SelectedItem.IsRoi;

                this.itemsPopupMenu.ShowPopup(MousePosition);
            }
        }

        private void exportRoiButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi)
            {
                NodeMaskROIDefinition n = new NodeMaskROIDefinition();
                n.VItem = this.SelectedItem.Item;
                n.ROIName = this.SelectedItem.Item.Image4DName;
                // The null-conditional call does nothing when no handler is attached.
                ExportRoiEvt?.Invoke(n);
            }
        }

        private void renameItemButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi)
            {
                // The dialog opens with the current name filled in; cancelling changes nothing.
                Forms.GetStringForm f = new Forms.GetStringForm("Rename ROI", this.SelectedItem.Item.Image4DName);

                if (f.ShowDialog() == DialogResult.OK)
                {
                    // Renames the underlying item and updates only this node's title cell. The
                    // tree is not rebuilt.
                    this.SelectedItem.Item.Image4DName = f.NewName;
                    this.SelectedItem.Node.SetValue("title", this.SelectedItem.Item.Image4DName);
                }
            }
        }

        private void qExportDBCTButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // When any condition other than the missing connection fails, for example no
            // Image4DInfo, the click does nothing and shows no message.
            if (this.SelectedItem != null && this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null && this.dataConnectionManager.SelectedConnection != null)
            {
                // A manager is fetched for the connection selected in the database panel at the
                // time of the click.
                DataManager manager = this.dataConnectionManager.SelectedConnection.GetManager();
                ExportToDb(manager);
            }
            else
            {
                if (this.dataConnectionManager.SelectedConnection == null)
                {
                    Dialog.Message("No Database", "Please select a database to export to in the databse panel."); return;
                }
            }
        }

        /// <summary>
        /// Writes the selected ROI as a boolean series through the given manager. With createLink
        /// it also links the new series to the source series ID taken from
        /// MICEDatabaseInfo.SeriesID in the image info.
        /// </summary>
        private void ExportToDb(DataManager manager, bool createLink = false)
        {
            if (manager.CanImportImage)
            {
                // The wait cursor and progress form stay up until the cleanup after the try block.
                Cursor.Current = Cursors.WaitCursor;
                Forms.ProgressForm f = new Forms.ProgressForm("Exporting image..");
                // The connection is opened before the try, and CloseConnection runs after the
                // catch, so it is closed after both a successful and a reported failed import.
                manager.OpenConnection();
                try
                {
                    // The exported mask is frame 0 of the ROI, built by GetImage4DBool.
                    Image4DBool mask = this.GetImage4DBool();

                    // replace the UIDs
                    mask.Metadata.AddOrUpdateValue("SeriesInstanceUID", DicomHelper.GetUID());
                    mask.Metadata.AddOrUpdateValue("SOPInstanceUID", DicomHelper.GetUID());

                    // seriesID receives the new series' database ID, which the link below uses as
                    // the target.
                    DataManager.ProcessResult r = manager.ImportImage4D(mask, out int seriesID);

                    // error handling
                    if (r == DataManager.ProcessResult.FAILED)
                    {
                        // Failed and duplicate imports throw to the catch below, which tells the
                        // user; the connection, progress form and cursor are then closed as usual.
                        throw new Exception(manager.ErrorMessage);
                    }

                    if (r == DataManager.ProcessResult.DUPLICATE)
                    {
                        throw new Exception("Series already exist in the database, a new SOPInstanceUID is needed.");
                    }

                    if (createLink)
                    {
                        if (manager.CanLinkSeries)
                        {
                            // A failed link is reported but does not undo the import that has already
                            // succeeded.
                            try
                            {
                                // try to link data if options was specified, and it is supported in this database
                                string id = ((int)this.SelectedItem.Item.Image4DInfo.Clone().GetValue<double>("MICEDatabaseInfo.SeriesID")).ToString();
                                manager.AddLink(id, seriesID.ToString());
                            }
                            catch (Exception ex)
                            {
                                Dialog.Message("Link Error", ex.Message);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Dialog.Message("Export Error", ex.Message);
                }

                manager.CloseConnection();
                f.Stop();
                Cursor.Current = Cursors.Default;
            } 
            else
            {
                // Managers that cannot import images get a message instead of an export.
                Dialog.Message("Error", "Selected database does not support image import from MICE Toolkit.");
            }
        }

        private void qExportFileCTButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // The folder dialog opens only after the other checks pass, since && stops at the
            // first false condition.
            if (this.SelectedItem != null && this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null && Dialog.SelectFolder(out string path))
            {
                Cursor.Current = Cursors.WaitCursor;

                Forms.ProgressForm f = new Forms.ProgressForm("Export as CT");
                f.SetStatus("Generating files..");
                // One DICOM file object per file of the CT-modality export, built from the ROI's
                // frame 0.
                var files = this.GetFiles();
                // Counts from 1 for the progress text only.
                int filecount = 1;
                foreach (var file in files)
                {
                    f.SetStatus("Exporting file " + filecount.ToString() + "..");
                    try
                    {
                        // Each file is named CT.<SOPInstanceUID>.dcm in the chosen folder. The
                        // first failed save stops the loop, leaving earlier files written.
                        file.Save(Path.Combine(path, "CT." + file.Dataset.Get<string>(Dicom.DicomTag.SOPInstanceUID, 0) + ".dcm"));
                    }
                    catch (Exception ex)
                    {
                        Dialog.Message("Export Error", ex.Message);
                        break;
                    }
                    filecount++;
                }
                f.Stop();

                Cursor.Current = Cursors.Default;
            }
        }

        private void qExportDBRTSButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null && this.dataConnectionManager.SelectedConnection != null)
            {
                DataManager manager = this.dataConnectionManager.SelectedConnection.GetManager();
                Cursor.Current = Cursors.WaitCursor;
                Forms.ProgressForm f = new Forms.ProgressForm("Exporting structure..");

                // The structure set is written to a folder of its own and imported from there.
                string path = Path.Combine(Path.GetTempPath(), DicomHelper.GetUID());
                try
                {
                    this.ExportStruct(path);
                    manager.OpenConnection();
                    // Every file in the folder is imported, each tagged with the ROI name.
                    foreach (string file in Directory.GetFiles(path))
                    {
                        if (manager.ImportDicomFile(Dicom.DicomFile.Open(file), this.SelectedItem.Item.Image4DName) == DataManager.ProcessResult.FAILED)
                        {
                            // The connection is closed before throwing, since the catch below does
                            // not close it.
                            manager.CloseConnection();
                            throw new Exception(manager.ErrorMessage);
                        }
                    }
                    manager.CloseConnection();
                    // The temporary folder is deleted only after every file has been imported.
                    Directory.Delete(path, true);
                }
                catch (Exception ex)
                {
                    Dialog.Message("Export Error", ex.Message);
                }
                f.Stop();
                Cursor.Current = Cursors.Default;
            }
            else if (this.dataConnectionManager.SelectedConnection == null)
            {
                Dialog.Message("No Database", "Please select a database to export to in the databse panel.");
            }
        }

        private void qExportFileRTSButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null && Dialog.SelectFolder(out string path))
            {
                Cursor.Current = Cursors.WaitCursor;
                Forms.ProgressForm f = new Forms.ProgressForm("Export as RT-STRUCT");
                f.SetStatus("Generating structure..");
                try
                {
                    // The structure file is written straight into the chosen folder; any failure
                    // is shown as an export error.
                    this.ExportStruct(path);
                }
                catch (Exception ex)
                {
                    Dialog.Message("Export Error", ex.Message);
                }
                f.Stop();
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// Writes the selected ROI as one RT structure set file in the folder: the mask is traced
        /// into a structure by NodeMaskToStruct and written by NodeExportRTSTRUCT against an image
        /// of the ROI's own geometry and info.
        /// </summary>
        private void ExportStruct(string path)
        {
            Image4DBool mask = this.GetImage4DBool();
            // Repeater nodes inject ready values into the node graph: the mask here and an empty
            // reference image below.
            NodeIORepeater roi = new NodeIORepeater(typeof(Image4DBool));
            roi.Outputs["Out"].SetValue(mask);
            NodeIORepeater reference = new NodeIORepeater(typeof(Image4DFloat));
            // The reference image is an empty float image cloned from the mask's geometry, so the
            // structure set matches the ROI's grid.
            reference.Outputs["Out"].SetValue(Image4DFloat.CloneEmpty(mask));

            NodeMaskToStruct structure = new NodeMaskToStruct { SName = mask.Name };
            roi.Outputs["Out"].ConnectTo(structure.Inputs["Mask"]);
            // The structure node is evaluated before the export node is connected to its output
            // and evaluated.
            structure.Evaluate();

            NodeExportRTSTRUCT export = new NodeExportRTSTRUCT { OutPath = path };
            reference.Outputs["Out"].ConnectTo(export.Inputs["Reference Image"]);
            structure.Outputs["Out"].ConnectTo(export.Inputs["Structures"]);
            export.Evaluate();
        }

        private List<Dicom.DicomFile> GetFiles()
        {
            // The ROI mask from GetImage4DBool, turned into CT-modality DICOM files.
            return DicomProcessor.GetDicomFiles(this.GetImage4DBool(), DicomProcessor.DicomExportModality.CT, false, false);
        }

        private Image4DBool GetImage4DBool()
        {
            var info = this.SelectedItem.Item.Image4DInfo.Clone();
            // Builds a single-frame boolean image with the selected ROI's geometry and a clone of
            // its info, then copies in frame 0 only. Later frames of a multi-frame ROI are not
            // part of the result.
            var img = Image4D.CopyVoxels(Image4DBool.CreateEmpty(
                this.SelectedItem.Item.Image4DName,
                this.SelectedItem.Item.Geometry.SizeX, this.SelectedItem.Item.Geometry.SizeY, this.SelectedItem.Item.Geometry.SizeZ,
                1,
                this.SelectedItem.Item.Geometry.VoxelSizeX, this.SelectedItem.Item.Geometry.VoxelSizeY, this.SelectedItem.Item.Geometry.VoxelSizeZ,
                this.SelectedItem.Item.Geometry.Position,
                this.SelectedItem.Item.Geometry.Orientation,
                info,
                null), this.SelectedItem.Item.FrameData[0]);

            return img;
        }

        private void convertToRoiButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && !this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null)
            {
                // The source item and its window are captured before AddRoi, because AddRoi
                // changes SelectedItem.
                RenderItem source = SelectedItem;
                VisualizationItem sourceItem = source.Item;
                Cursor.Current = Cursors.WaitCursor;

                var lowerBound = source.WindowLow;
                var upperBound = source.WindowHigh;

                // The new blank ROI becomes the selected item through UpdateItems, so the source
                // is captured first in local variables.
                RenderItem target = this.AddRoi();
                float voxel = 0f;

                // Float images are thresholded with the source's window; for a window of 100 to
                // 300 a voxel of 300 is included.
                if (sourceItem.ValueType == typeof(float))
                {
                    // Loops run x, then y, then z over the full source grid, which the new ROI
                    // shares since it was created from the same item.
                    for (int i = 0; i < sourceItem.Geometry.SizeX; i++)
                    {
                        for (int j = 0; j < sourceItem.Geometry.SizeY; j++)
                        {
                            for (int k = 0; k < sourceItem.Geometry.SizeZ; k++)
                            {
                                // Reads the voxel from the render item's current data;
                                // GetVoxelFloat decides which frame that is.
                                voxel = source.GetVoxelFloat(i, j, k);

                                // The lower bound is exclusive and the upper bound inclusive. A
                                // voxel equal to WindowLow is left out of the new ROI.
                                if (voxel > lowerBound && voxel <= upperBound)
                                {
                                    target.SetVoxelAsByte(i, j, k, 1);
                                }
                            }
                        }
                    }
                }

                // Byte sources are copied voxel for voxel as booleans. Other value types leave the
                // new ROI empty.
                if (sourceItem.ValueType == typeof(byte))
                {
                    for (int i = 0; i < sourceItem.Geometry.SizeX; i++)
                    {
                        for (int j = 0; j < sourceItem.Geometry.SizeY; j++)
                        {
                            for (int k = 0; k < sourceItem.Geometry.SizeZ; k++)
                            {
                                // For byte sources any voxel GetVoxelBool reports as true becomes
                                // 1 in the ROI.
                                if (source.GetVoxelBool(i, j, k))
                                {
                                    target.SetVoxelAsByte(i, j, k, 1);
                                }
                            }
                        }
                    }
                }

                // Voxel writes go straight into the image data, so it must be marked modified
                // before the render will show them.
                target.Item.FrameData[target.CurrentFrame].Modified();
                // Renders the selected window so the filled ROI shows at once.
                this.SelectedRenderer.Render();
                Cursor.Current = Cursors.Default;
            }
        }

        private void interpolateButton_Click(object sender, EventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi)
            {
                RenderItem source = SelectedItem;
                Cursor.Current = Cursors.WaitCursor;

                // The interpolation runs on a copy of frame 0, so a failure leaves the current ROI
                // untouched. The result is added as a new ROI rather than replacing this one.
                vtkImageData clone = VTKHelper.CloneByteImage(source.Item.FrameData[0]);

                try
                {
                    // performing the interpolation
                    Mice.Types.Image4DProcessor.MorphologicalContourInterpolation(clone, this.SelectedRenderer.DataPlane, null);
                }
                catch
                {
                    Dialog.Message("Error","Could not interpolate between slices, at the moment its not possible to interpolate slices where the intersection of the two slices is zero.");
                    Cursor.Current = Cursors.Default;
                    return;
                }

                // AddRoi may return null if the renderer refuses the item, in which case the next
                // line would throw.
                RenderItem target = this.AddRoi(clone);

                // Both the clone and the frame now held by the new ROI are marked modified so the
                // next render picks up the interpolated voxels.
                clone.Modified();
                target.Item.FrameData[target.CurrentFrame].Modified();
                this.SelectedRenderer.Render();
                Cursor.Current = Cursors.Default;
            }
        }

        private void roiStatisticsButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            if (this.SelectedItem != null && this.SelectedItem.IsRoi)
            {
                RenderItem source = SelectedItem;
                VisualizationItem sourceItem = source.Item;
                Cursor.Current = Cursors.WaitCursor;

                // A one-frame boolean mask with the ROI's grid and no image info; it only selects
                // voxels, so no metadata is needed.
                Image4DBool mask = Image4DBool.CreateEmpty(
                    sourceItem.Image4DName,
                    sourceItem.Geometry.SizeX,
                    sourceItem.Geometry.SizeY,
                    sourceItem.Geometry.SizeZ,
                    1,
                    sourceItem.Geometry.VoxelSizeX,
                    sourceItem.Geometry.VoxelSizeY,
                    sourceItem.Geometry.VoxelSizeZ,
                    sourceItem.Geometry.Position, 
                    sourceItem.Geometry.Orientation,
                    null,
                    null);

                // Reads the raw scalar buffer of ROI frame 0, so the loop below assumes one byte
                // per voxel in x-fastest order matching the mask.
                IntPtr data = sourceItem.FrameData[0].GetScalarPointer();
                // mask.Count is the voxel count of one frame, which sets both the buffer size and
                // the number of bytes read.
                byte[] bytes = new byte[mask.Count];

                // Copy data from unmanaged memory to managed buffer
                Marshal.Copy(data, bytes, 0, mask.Count);

                // Any non-zero byte in the ROI frame counts as inside the mask. Only mask.Count
                // bytes are read, one per voxel of a single frame.
                for (int i = 0; i < mask.Count; i++)
                {
                    mask[i] = (bytes[i] > 0 ? true : false);
                }

                // creating the data collection
                DataCollection dc = new DataCollection();
                dc.Name = "Statistics";
                List<string> fields = new List<string>();
                fields.Add("Patient ID");
                fields.Add("Patient Name"); 
                fields.Add("Series Date");
                fields.Add("Image Name");
                fields.Add("Mask Name");
                fields.Add("Mean");
                fields.Add("Max");
                fields.Add("Min");
                fields.Add("Median");
                fields.Add("Standard Deviation");
                fields.Add("Volume cc");
                fields.Add("Quantile (25%)");
                fields.Add("Quantile (75%)");
                // Thirteen columns: five identity fields followed by eight statistics, matching
                // the thirteen values each row receives.
                dc.NewDataTable("Statistics", fields);


                // Statistics are collected for every non-ROI item in all six windows, not just the
                // selected one. An item whose lookups throw is skipped silently by the empty
                // catch.
                foreach (VisualizationWindow win in this.Windows)
                {
                    foreach (RenderItem target in win.MiceRenderer.RenderItems)
                    {
                        if (target.Item != null && !target.IsRoi && target.Item.OriginalImage != null) // isRoi is caught, but the target could contain a null object, try-catch will handle exceptions from this
                        {
                            try
                            {
                                // Applies the ROI mask to each candidate image's original data;
                                // the mask's grid is assumed to match the image's.
                                var voxels = Image4DFloat.GetMaskedVoxels3D(target.Item.OriginalImage, mask);

                                // The first five cells identify the patient, the series date, the
                                // image and the ROI, in the column order above.
                                List<string> row = new List<string>()
                                {
                                    target.Item.Image4DInfo.PatientID,
                                    target.Item.Image4DInfo.PatientName,
                                    target.Item.Image4DInfo.SeriesDate,
                                    target.Item.Name,
                                    sourceItem.Image4DName,
                                };

                                // An empty overlap still produces a row, with N/A for each
                                // statistic and "0" for the volume.
                                if (voxels.Length > 0)
                                {
                                    // The masked voxels span every frame, so the count is divided
                                    // by SizeT to get voxels per frame before scaling. The
                                    // division is integer division. Dividing by 1000 turns cubic
                                    // millimetres into cc, so 2000 voxels over 2 frames of 1 mm³
                                    // each gives 1000 mm³, or 1.0 cc.
                                    double seriesVoxelVolume = target.Item.OriginalImage.VoxelVolume * (voxels.Length / target.Item.OriginalImage.SizeT) / 1000.0;

                                    double median;
                                    // Median is called with empty lists for its other parameters;
                                    // only the median output is used.
                                    Image4DFloat.Median(voxels, new List<int>(), out median, new List<double>());
                                    row.Add(Image4DFloat.Mean(voxels).ToString());
                                    row.Add(Image4DFloat.Max(voxels).ToString());
                                    row.Add(Image4DFloat.Min(voxels).ToString());
                                    row.Add(median.ToString());
                                    row.Add(Image4DFloat.SD(voxels).ToString());
                                    row.Add(seriesVoxelVolume.ToString());
                                    // The 25% and 75% quantiles fill the last two columns.
                                    row.Add(Image4DFloat.Quantile(voxels, 25).ToString());
                                    row.Add(Image4DFloat.Quantile(voxels, 75).ToString());
                                }
                                else
                                {
                                    row.Add("N/A");
                                    row.Add("N/A");
                                    row.Add("N/A");
                                    row.Add("N/A");
                                    row.Add("N/A");
                                    row.Add("0");
                                    row.Add("N/A");
                                    row.Add("N/A");
                                }

                                dc.AddRow(row);
                            }
                            catch
                            { }
                        }
                    }
                }

                // The statistics panel and viewer are created once and reused. Each later run adds
                // a page named after the ROI.
                if (this.ROIStatPanel == null)
                {
                    // The panel is created floating and then docked as a tabbed document next to
                    // the other documents.
                    this.ROIStatPanel = this.Panel.DockManager.AddPanel(DockingStyle.Float);
                    this.ROIStatPanel.Text = "ROI Statistics";
                    this.DataViewer = new MetadataViewerControl();
                    this.DataViewer.Dock = DockStyle.Fill;
                    this.DataViewer.Panel = this.ROIStatPanel;

                    this.ROIStatPanel.AddControl(this.DataViewer);

                    this.Panel.DockManager.DockController.DockAsTabbedDocument(this.ROIStatPanel);
                }

                // Each run adds a page named after the ROI, so several ROIs can be compared side
                // by side.
                this.DataViewer.AddPage(source.Item.Image4DName, dc);

                Cursor.Current = Cursors.Default;
            }
        }

        private void exportToDbLinkedMaskButton_ItemClick(object sender, ItemClickEventArgs e)
        {
            // Requires an ROI with image info, since the target database and source series both
            // come from that info.
            if (this.SelectedItem != null && this.SelectedItem.IsRoi && this.SelectedItem.Item.Image4DInfo != null)
            {
                try
                {
                    // The database name comes from the ROI's own image info, so the linked export
                    // goes to the database the source image came from, not the one selected in the
                    // database panel.
                    string name = this.SelectedItem.Item.Image4DInfo.GetValue<string>("MICEDatabaseInfo.DatabaseName").Trim();

                    // Looks up the manager registered under that database name; a missing name or
                    // unknown database throws and is shown in the error dialog.
                    var manager = ConnectionSettings.ConnectionManager.GetManager(name);
                    // createLink true makes ExportToDb also link the new mask series to the source
                    // series.
                    ExportToDb(manager, true);
                }
                catch (Exception x)
                {
                    Dialog.Message("Error", x.Message); return;
                }
            }
        }


        #region Designer

        /// <summary>
        /// Owns the bar manager, playback timer, image collection and popup menu, which Dispose
        /// releases with it.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private DevExpress.XtraEditors.TrackBarControl frameTrackBar;
        private Mice.Visualization.ColorEdit colorEdit;
        private Mice.Visualization.WindowEdit windowEdit;
        private Mice.Visualization.PlotEdit opacityEdit;
        private DevExpress.XtraEditors.PanelControl renderPanelControl;
        private DevExpress.XtraBars.BarManager barManager;
        private DevExpress.XtraBars.BarDockControl barDockControlTop;
        private DevExpress.XtraBars.BarDockControl barDockControlBottom;
        private DevExpress.XtraBars.BarDockControl barDockControlLeft;
        private DevExpress.XtraBars.BarDockControl barDockControlRight;
        private DevExpress.XtraEditors.LabelControl labelControl1;
        private DevExpress.XtraEditors.LabelControl labelControl3;
        private DevExpress.XtraEditors.LabelControl timeLabel;
        private DevExpress.XtraEditors.TrackBarControl glossControl;
        private DevExpress.XtraEditors.CheckButton shadeButton;
        private DevExpress.XtraEditors.CheckButton clipButton;
        private DevExpress.XtraEditors.SimpleButton resetClipButton;
        private DevExpress.XtraEditors.CheckButton playButton;
        /// <summary>
        /// Drives playback; its interval comes from fpsEdit and it runs only while the play button
        /// is checked.
        /// </summary>
        private System.Windows.Forms.Timer playbackTimer;
        private DevExpress.XtraEditors.CheckButton playAllLayersButton;
        private DevExpress.XtraEditors.CheckButton playSlicesButton;
        private DevExpress.XtraEditors.LabelControl labelControl4;
        private DevExpress.XtraEditors.SpinEdit fpsEdit;
        private DevExpress.XtraEditors.CheckButton playReverseButton;
        private DevExpress.XtraEditors.CheckButton playPingPongButton;
        /// <summary>
        /// Text fields showing the window bounds; they accept input only while the window is
        /// locked.
        /// </summary>
        private DevExpress.XtraEditors.TextEdit maxWindowEdit;
        private DevExpress.XtraEditors.LabelControl labelControl6;
        private DevExpress.XtraEditors.LabelControl labelControl5;
        private DevExpress.XtraEditors.TextEdit minWindowEdit;
        private DevExpress.XtraEditors.CheckButton lockButton;
        private DevExpress.XtraEditors.ComboBoxEdit interpolationEdit;
        private DevExpress.XtraTreeList.TreeList viewportItemsTreeList;
        /// <summary>
        /// Fixed glyphs at indices 0 to 6; index 4 marks hidden items, and ROI colour icons are
        /// appended after index 6.
        /// </summary>
        private DevExpress.Utils.ImageCollection viewportItemsCollection;
        private DevExpress.XtraTreeList.Columns.TreeListColumn titleColumn;
        private DevExpress.XtraTreeList.Columns.TreeListColumn buttonColumn;
        private DevExpress.XtraEditors.CheckButton paintErase;
        private DevExpress.XtraEditors.CheckButton paintRoundBrush;
        /// <summary>
        /// Holds which of the six slots are active and which is selected; its change events drive
        /// the layout and window selection.
        /// </summary>
        private Mice.Visualization.ViewPortSelector viewportSelector;
        /// <summary>
        /// Brush diameter in millimetres; UpdatePaintMode and its own change handler pass half of
        /// it as the radius.
        /// </summary>
        private DevExpress.XtraEditors.SpinEdit brushSizeSpinEdit;
        private DevExpress.XtraEditors.LabelControl labelControl7;
        private DevExpress.XtraBars.BarButtonItem exportRoiButton;
        private DevExpress.XtraBars.PopupMenu itemsPopupMenu;
        private DevExpress.XtraBars.BarSubItem barSubItem1;
        private DevExpress.XtraBars.BarButtonItem qExportDBRTSButton;
        private DevExpress.XtraBars.BarButtonItem qExportDBCTButton;
        private DevExpress.XtraBars.BarSubItem barSubItem2;
        private DevExpress.XtraBars.BarButtonItem qExportFileRTSButton;
        private DevExpress.XtraBars.BarButtonItem qExportFileCTButton;
        private DevExpress.XtraBars.BarSubItem quickExportMenu;
        private DevExpress.XtraBars.BarButtonItem renameItemButton;
        private DevExpress.XtraEditors.CheckButton paintFillRegionGrow;
        private DevExpress.XtraBars.BarButtonItem convertToRoiButton;
        private DevExpress.XtraEditors.SimpleButton interpolateButton;
        private DevExpress.XtraEditors.CheckButton paintSpline;
        private DevExpress.XtraTreeList.Columns.TreeListColumn layerColumn;
        private DevExpress.XtraBars.BarButtonItem roiStatisticsButton;
        private DevExpress.XtraBars.BarButtonItem exportToDbLinkedMaskButton;

        protected override void Dispose(bool disposing)
        {
            // Releases the components container only on an explicit dispose, then lets the base
            // class dispose the child controls.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds and places the designer controls and wires most of their events; the constructor
        /// adds the windows, the shared row editor and the remaining events afterwards.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel1 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            DevExpress.XtraEditors.Repository.TrackBarLabel trackBarLabel2 = new DevExpress.XtraEditors.Repository.TrackBarLabel();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(VisualizationControl));
            this.frameTrackBar = new DevExpress.XtraEditors.TrackBarControl();
            this.colorEdit = new Mice.Visualization.ColorEdit();
            this.windowEdit = new Mice.Visualization.WindowEdit();
            this.opacityEdit = new Mice.Visualization.PlotEdit();
            this.barManager = new DevExpress.XtraBars.BarManager(this.components);
            this.barDockControlTop = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlBottom = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlLeft = new DevExpress.XtraBars.BarDockControl();
            this.barDockControlRight = new DevExpress.XtraBars.BarDockControl();
            this.exportRoiButton = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem1 = new DevExpress.XtraBars.BarSubItem();
            this.exportToDbLinkedMaskButton = new DevExpress.XtraBars.BarButtonItem();
            this.qExportDBCTButton = new DevExpress.XtraBars.BarButtonItem();
            this.qExportDBRTSButton = new DevExpress.XtraBars.BarButtonItem();
            this.barSubItem2 = new DevExpress.XtraBars.BarSubItem();
            this.qExportFileCTButton = new DevExpress.XtraBars.BarButtonItem();
            this.qExportFileRTSButton = new DevExpress.XtraBars.BarButtonItem();
            this.quickExportMenu = new DevExpress.XtraBars.BarSubItem();
            this.renameItemButton = new DevExpress.XtraBars.BarButtonItem();
            this.convertToRoiButton = new DevExpress.XtraBars.BarButtonItem();
            this.roiStatisticsButton = new DevExpress.XtraBars.BarButtonItem();
            this.renderPanelControl = new DevExpress.XtraEditors.PanelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl3 = new DevExpress.XtraEditors.LabelControl();
            this.timeLabel = new DevExpress.XtraEditors.LabelControl();
            this.shadeButton = new DevExpress.XtraEditors.CheckButton();
            this.glossControl = new DevExpress.XtraEditors.TrackBarControl();
            this.clipButton = new DevExpress.XtraEditors.CheckButton();
            this.resetClipButton = new DevExpress.XtraEditors.SimpleButton();
            this.playButton = new DevExpress.XtraEditors.CheckButton();
            this.playbackTimer = new System.Windows.Forms.Timer(this.components);
            this.playAllLayersButton = new DevExpress.XtraEditors.CheckButton();
            this.playSlicesButton = new DevExpress.XtraEditors.CheckButton();
            this.fpsEdit = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl4 = new DevExpress.XtraEditors.LabelControl();
            this.playReverseButton = new DevExpress.XtraEditors.CheckButton();
            this.playPingPongButton = new DevExpress.XtraEditors.CheckButton();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl6 = new DevExpress.XtraEditors.LabelControl();
            this.maxWindowEdit = new DevExpress.XtraEditors.TextEdit();
            this.minWindowEdit = new DevExpress.XtraEditors.TextEdit();
            this.lockButton = new DevExpress.XtraEditors.CheckButton();
            this.interpolationEdit = new DevExpress.XtraEditors.ComboBoxEdit();
            this.viewportItemsTreeList = new DevExpress.XtraTreeList.TreeList();
            this.layerColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.titleColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.buttonColumn = new DevExpress.XtraTreeList.Columns.TreeListColumn();
            this.viewportItemsCollection = new DevExpress.Utils.ImageCollection(this.components);
            this.paintRoundBrush = new DevExpress.XtraEditors.CheckButton();
            this.viewportSelector = new Mice.Visualization.ViewPortSelector();
            this.paintErase = new DevExpress.XtraEditors.CheckButton();
            this.brushSizeSpinEdit = new DevExpress.XtraEditors.SpinEdit();
            this.labelControl7 = new DevExpress.XtraEditors.LabelControl();
            this.itemsPopupMenu = new DevExpress.XtraBars.PopupMenu(this.components);
            this.paintFillRegionGrow = new DevExpress.XtraEditors.CheckButton();
            this.interpolateButton = new DevExpress.XtraEditors.SimpleButton();
            this.paintSpline = new DevExpress.XtraEditors.CheckButton();
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.renderPanelControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.glossControl)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.glossControl.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpsEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxWindowEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minWindowEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.interpolationEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewportItemsTreeList)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewportItemsCollection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.brushSizeSpinEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsPopupMenu)).BeginInit();
            this.SuspendLayout();

            this.frameTrackBar.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.frameTrackBar.EditValue = null;
            this.frameTrackBar.Location = new System.Drawing.Point(5, 560);
            this.frameTrackBar.Name = "frameTrackBar";
            this.frameTrackBar.Properties.LabelAppearance.Font = new System.Drawing.Font("Segoe UI", 6.75F);
            this.frameTrackBar.Properties.LabelAppearance.Options.UseFont = true;
            this.frameTrackBar.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.frameTrackBar.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            trackBarLabel1.Label = "0";
            trackBarLabel2.Label = "10";
            trackBarLabel2.Value = 10;
            this.frameTrackBar.Properties.Labels.AddRange(new DevExpress.XtraEditors.Repository.TrackBarLabel[] { trackBarLabel1, trackBarLabel2 });
            this.frameTrackBar.Properties.LargeChange = 1;
            this.frameTrackBar.Properties.ShowLabels = true;
            this.frameTrackBar.Size = new System.Drawing.Size(245, 71);
            this.frameTrackBar.TabIndex = 25;

            this.colorEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.colorEdit.Location = new System.Drawing.Point(3, 728);
            this.colorEdit.MaxValue = 1D;
            this.colorEdit.MinValue = 0D;
            this.colorEdit.Name = "colorEdit";
            this.colorEdit.Size = new System.Drawing.Size(248, 57);
            this.colorEdit.TabIndex = 18;
            this.colorEdit.Title = "Colormap";

            this.windowEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.windowEdit.Location = new System.Drawing.Point(3, 610);
            this.windowEdit.Name = "windowEdit";
            this.windowEdit.NumberOfBins = 0;
            this.windowEdit.Size = new System.Drawing.Size(248, 82);
            this.windowEdit.TabIndex = 17;
            this.windowEdit.Title = "Window Level";
            this.windowEdit.WindowHigh = 1D;

            this.opacityEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.opacityEdit.LineColor = System.Drawing.Color.FromArgb(150, 255, 255, 255);
            this.opacityEdit.Location = new System.Drawing.Point(3, 780);
            this.opacityEdit.MaxValue = 1D;
            this.opacityEdit.MinValue = 0D;
            this.opacityEdit.Name = "opacityEdit";
            this.opacityEdit.Size = new System.Drawing.Size(248, 95);
            this.opacityEdit.TabIndex = 16;
            this.opacityEdit.Title = "Volume Intensity Opacity";

            this.barManager.DockControls.Add(this.barDockControlTop);
            this.barManager.DockControls.Add(this.barDockControlBottom);
            this.barManager.DockControls.Add(this.barDockControlLeft);
            this.barManager.DockControls.Add(this.barDockControlRight);
            this.barManager.Form = this;
            this.barManager.Items.AddRange(new DevExpress.XtraBars.BarItem[] {
                this.exportRoiButton,
                this.barSubItem1,
                this.barSubItem2,
                this.qExportDBRTSButton,
                this.qExportDBCTButton,
                this.qExportFileRTSButton,
                this.qExportFileCTButton,
                this.quickExportMenu,
                this.renameItemButton,
                this.convertToRoiButton,
                this.roiStatisticsButton,
                this.exportToDbLinkedMaskButton});
            this.barManager.MaxItemId = 16;

            this.barDockControlTop.CausesValidation = false;
            this.barDockControlTop.Dock = System.Windows.Forms.DockStyle.Top;
            this.barDockControlTop.Location = new System.Drawing.Point(0, 0);
            this.barDockControlTop.Manager = this.barManager;
            this.barDockControlTop.Size = new System.Drawing.Size(1238, 0);

            this.barDockControlBottom.CausesValidation = false;
            this.barDockControlBottom.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.barDockControlBottom.Location = new System.Drawing.Point(0, 878);
            this.barDockControlBottom.Manager = this.barManager;
            this.barDockControlBottom.Size = new System.Drawing.Size(1238, 0);

            this.barDockControlLeft.CausesValidation = false;
            this.barDockControlLeft.Dock = System.Windows.Forms.DockStyle.Left;
            this.barDockControlLeft.Location = new System.Drawing.Point(0, 0);
            this.barDockControlLeft.Manager = this.barManager;
            this.barDockControlLeft.Size = new System.Drawing.Size(0, 878);

            this.barDockControlRight.CausesValidation = false;
            this.barDockControlRight.Dock = System.Windows.Forms.DockStyle.Right;
            this.barDockControlRight.Location = new System.Drawing.Point(1238, 0);
            this.barDockControlRight.Manager = this.barManager;
            this.barDockControlRight.Size = new System.Drawing.Size(0, 878);

            this.exportRoiButton.Caption = "To Selected Process";
            this.exportRoiButton.Id = 4;
            this.exportRoiButton.Name = "exportRoiButton";
            this.exportRoiButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exportRoiButton_ItemClick);

            this.barSubItem1.Caption = "To Database as...";
            this.barSubItem1.Id = 5;
            this.barSubItem1.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.exportToDbLinkedMaskButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.qExportDBCTButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.qExportDBRTSButton)});
            this.barSubItem1.Name = "barSubItem1";

            this.exportToDbLinkedMaskButton.Caption = "Linked Mask";
            this.exportToDbLinkedMaskButton.Id = 15;
            this.exportToDbLinkedMaskButton.Name = "exportToDbLinkedMaskButton";
            this.exportToDbLinkedMaskButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.exportToDbLinkedMaskButton_ItemClick);

            this.qExportDBCTButton.Caption = "Mask";
            this.qExportDBCTButton.Id = 8;
            this.qExportDBCTButton.Name = "qExportDBCTButton";
            this.qExportDBCTButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.qExportDBCTButton_ItemClick);

            this.qExportDBRTSButton.Caption = "RT-STRUCT";
            this.qExportDBRTSButton.Id = 7;
            this.qExportDBRTSButton.Name = "qExportDBRTSButton";
            this.qExportDBRTSButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.qExportDBRTSButton_ItemClick);

            this.barSubItem2.Caption = "To File as...";
            this.barSubItem2.Id = 6;
            this.barSubItem2.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.qExportFileCTButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.qExportFileRTSButton)});
            this.barSubItem2.Name = "barSubItem2";

            this.qExportFileCTButton.Caption = "CT";
            this.qExportFileCTButton.Id = 10;
            this.qExportFileCTButton.Name = "qExportFileCTButton";
            this.qExportFileCTButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.qExportFileCTButton_ItemClick);

            this.qExportFileRTSButton.Caption = "RT-STRUCT";
            this.qExportFileRTSButton.Id = 9;
            this.qExportFileRTSButton.Name = "qExportFileRTSButton";
            this.qExportFileRTSButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.qExportFileRTSButton_ItemClick);

            this.quickExportMenu.Caption = "Quick Export...";
            this.quickExportMenu.Id = 11;
            this.quickExportMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.exportRoiButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem1),
                new DevExpress.XtraBars.LinkPersistInfo(this.barSubItem2)});
            this.quickExportMenu.Name = "quickExportMenu";

            this.renameItemButton.Caption = "Rename";
            this.renameItemButton.Id = 12;
            this.renameItemButton.Name = "renameItemButton";
            this.renameItemButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.renameItemButton_ItemClick);

            this.convertToRoiButton.Caption = "Convert to ROI";
            this.convertToRoiButton.Id = 13;
            this.convertToRoiButton.Name = "convertToRoiButton";
            this.convertToRoiButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.convertToRoiButton_ItemClick);

            this.roiStatisticsButton.Caption = "ROI Statistics";
            this.roiStatisticsButton.Id = 14;
            this.roiStatisticsButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.roiStatisticsButton.ImageOptions.Image = global::Mice.Properties.Resources.summary_16x16;
            this.roiStatisticsButton.ImageOptions.LargeImage = global::Mice.Properties.Resources.summary_32x32;
            this.roiStatisticsButton.Name = "roiStatisticsButton";
            this.roiStatisticsButton.ItemClick += new DevExpress.XtraBars.ItemClickEventHandler(this.roiStatisticsButton_ItemClick);

            this.renderPanelControl.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.renderPanelControl.Location = new System.Drawing.Point(257, 24);
            this.renderPanelControl.Name = "renderPanelControl";
            this.renderPanelControl.Size = new System.Drawing.Size(978, 851);
            this.renderPanelControl.TabIndex = 27;

            this.labelControl1.Appearance.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Location = new System.Drawing.Point(257, 3);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(58, 15);
            this.labelControl1.TabIndex = 32;
            this.labelControl1.Text = "Viewports";

            this.labelControl3.Appearance.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.labelControl3.Appearance.Options.UseFont = true;
            this.labelControl3.Location = new System.Drawing.Point(5, 3);
            this.labelControl3.Name = "labelControl3";
            this.labelControl3.Size = new System.Drawing.Size(86, 15);
            this.labelControl3.TabIndex = 38;
            this.labelControl3.Text = "Viewport Items";

            this.timeLabel.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left | System.Windows.Forms.AnchorStyles.Right;
            this.timeLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.timeLabel.Appearance.Options.UseFont = true;
            this.timeLabel.Location = new System.Drawing.Point(95, 581);
            this.timeLabel.Name = "timeLabel";
            this.timeLabel.Size = new System.Drawing.Size(65, 17);
            this.timeLabel.TabIndex = 27;
            this.timeLabel.Text = "00:00:00.00";

            this.shadeButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.shadeButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.shadeButton.Appearance.Options.UseFont = true;
            this.shadeButton.Location = new System.Drawing.Point(135, 458);
            this.shadeButton.Name = "shadeButton";
            this.shadeButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.shadeButton.Size = new System.Drawing.Size(42, 17);
            this.shadeButton.TabIndex = 43;
            this.shadeButton.Text = "SHADE";
            this.shadeButton.CheckedChanged += new System.EventHandler(this.shadeButtonCheckedChanged);

            this.glossControl.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.glossControl.EditValue = 20;
            this.glossControl.Enabled = false;
            this.glossControl.Location = new System.Drawing.Point(172, 457);
            this.glossControl.MenuManager = this.barManager;
            this.glossControl.Name = "glossControl";
            this.glossControl.Properties.AutoSize = false;
            this.glossControl.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.glossControl.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.glossControl.Properties.Maximum = 100;
            this.glossControl.Properties.TickStyle = System.Windows.Forms.TickStyle.None;
            this.glossControl.Size = new System.Drawing.Size(73, 22);
            this.glossControl.TabIndex = 44;
            this.glossControl.Value = 20;
            this.glossControl.EditValueChanged += new System.EventHandler(this.glossControlEditValueChanged);

            this.clipButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.clipButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.clipButton.Appearance.Options.UseFont = true;
            this.clipButton.Location = new System.Drawing.Point(135, 481);
            this.clipButton.Name = "clipButton";
            this.clipButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.clipButton.Size = new System.Drawing.Size(42, 17);
            this.clipButton.TabIndex = 49;
            this.clipButton.Text = "CLIP";
            this.clipButton.CheckedChanged += new System.EventHandler(this.clipButtonCheckedChanged);

            this.resetClipButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.resetClipButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.resetClipButton.Appearance.Options.UseFont = true;
            this.resetClipButton.Location = new System.Drawing.Point(186, 480);
            this.resetClipButton.Name = "resetClipButton";
            this.resetClipButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.resetClipButton.Size = new System.Drawing.Size(56, 18);
            this.resetClipButton.TabIndex = 54;
            this.resetClipButton.Text = "RESET";
            this.resetClipButton.Click += new System.EventHandler(this.resetClipButtonClick);

            this.playButton.AllowFocus = false;
            this.playButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.playButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.playButton.Appearance.Options.UseFont = true;
            this.playButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.playButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("playButton.ImageOptions.Image")));
            this.playButton.Location = new System.Drawing.Point(13, 539);
            this.playButton.Name = "playButton";
            this.playButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.playButton.Size = new System.Drawing.Size(22, 22);
            this.playButton.TabIndex = 59;
            this.playButton.ToolTip = "Play Animation";
            this.playButton.CheckedChanged += new System.EventHandler(this.playButton_CheckedChanged);

            this.playbackTimer.Tick += new System.EventHandler(this.playbackTimer_Tick);

            this.playAllLayersButton.AllowFocus = false;
            this.playAllLayersButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.playAllLayersButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.playAllLayersButton.Appearance.Options.UseFont = true;
            this.playAllLayersButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.playAllLayersButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("playAllLayersButton.ImageOptions.Image")));
            this.playAllLayersButton.Location = new System.Drawing.Point(60, 539);
            this.playAllLayersButton.Name = "playAllLayersButton";
            this.playAllLayersButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.playAllLayersButton.Size = new System.Drawing.Size(22, 22);
            this.playAllLayersButton.TabIndex = 64;
            this.playAllLayersButton.ToolTip = "All Layers";

            this.playSlicesButton.AllowFocus = false;
            this.playSlicesButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.playSlicesButton.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.playSlicesButton.Appearance.Options.UseFont = true;
            this.playSlicesButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.playSlicesButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("playSlicesButton.ImageOptions.Image")));
            this.playSlicesButton.Location = new System.Drawing.Point(36, 539);
            this.playSlicesButton.Name = "playSlicesButton";
            this.playSlicesButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.playSlicesButton.Size = new System.Drawing.Size(22, 22);
            this.playSlicesButton.TabIndex = 69;
            this.playSlicesButton.ToolTip = "Slicing Animation";

            this.fpsEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.fpsEdit.EditValue = new decimal(new int[] { 10, 0, 0, 0 });
            this.fpsEdit.Location = new System.Drawing.Point(200, 540);
            this.fpsEdit.MenuManager = this.barManager;
            this.fpsEdit.Name = "fpsEdit";
            this.fpsEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.fpsEdit.Properties.MaxValue = new decimal(new int[] { 60, 0, 0, 0 });
            this.fpsEdit.Size = new System.Drawing.Size(42, 20);
            this.fpsEdit.TabIndex = 0;
            this.fpsEdit.EditValueChanged += new System.EventHandler(this.fpsEdit_EditValueChanged);

            this.labelControl4.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.labelControl4.Location = new System.Drawing.Point(172, 544);
            this.labelControl4.Name = "labelControl4";
            this.labelControl4.Size = new System.Drawing.Size(21, 13);
            this.labelControl4.TabIndex = 0;
            this.labelControl4.Text = "FPS:";

            this.playReverseButton.AllowFocus = false;
            this.playReverseButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.playReverseButton.Appearance.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.playReverseButton.Appearance.Options.UseFont = true;
            this.playReverseButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.playReverseButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("playReverseButton.ImageOptions.Image")));
            this.playReverseButton.Location = new System.Drawing.Point(84, 539);
            this.playReverseButton.Name = "playReverseButton";
            this.playReverseButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.playReverseButton.Size = new System.Drawing.Size(22, 22);
            this.playReverseButton.TabIndex = 70;
            this.playReverseButton.ToolTip = "Reverse Animation Direction";
            this.playReverseButton.CheckedChanged += new System.EventHandler(this.playReverseButton_CheckedChanged);

            this.playPingPongButton.AllowFocus = false;
            this.playPingPongButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.playPingPongButton.Appearance.Font = new System.Drawing.Font("Arial", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.playPingPongButton.Appearance.Options.UseFont = true;
            this.playPingPongButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.playPingPongButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("playPingPongButton.ImageOptions.Image")));
            this.playPingPongButton.Location = new System.Drawing.Point(109, 539);
            this.playPingPongButton.Name = "playPingPongButton";
            this.playPingPongButton.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.playPingPongButton.Size = new System.Drawing.Size(22, 22);
            this.playPingPongButton.TabIndex = 71;
            this.playPingPongButton.ToolTip = "Ping Pong";
            this.playPingPongButton.CheckedChanged += new System.EventHandler(this.playPingPongButton_CheckedChanged);

            this.labelControl5.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.labelControl5.Appearance.Font = new System.Drawing.Font("Arial", 18F);
            this.labelControl5.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.labelControl5.Appearance.Options.UseFont = true;
            this.labelControl5.Appearance.Options.UseForeColor = true;
            this.labelControl5.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl5.Location = new System.Drawing.Point(102, 695);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(16, 19);
            this.labelControl5.TabIndex = 80;
            this.labelControl5.Text = "«";

            this.labelControl6.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.labelControl6.Appearance.Font = new System.Drawing.Font("Arial", 18F);
            this.labelControl6.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.labelControl6.Appearance.Options.UseFont = true;
            this.labelControl6.Appearance.Options.UseForeColor = true;
            this.labelControl6.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl6.Location = new System.Drawing.Point(139, 695);
            this.labelControl6.Name = "labelControl6";
            this.labelControl6.Size = new System.Drawing.Size(16, 19);
            this.labelControl6.TabIndex = 79;
            this.labelControl6.Text = "»";

            this.maxWindowEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.maxWindowEdit.EditValue = "1";
            this.maxWindowEdit.Enabled = false;
            this.maxWindowEdit.Location = new System.Drawing.Point(154, 700);
            this.maxWindowEdit.Name = "maxWindowEdit";
            this.maxWindowEdit.Properties.Appearance.Font = new System.Drawing.Font("Arial", 7.5F);
            this.maxWindowEdit.Properties.Appearance.Options.UseFont = true;
            this.maxWindowEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.maxWindowEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.maxWindowEdit.Properties.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.maxWindowEdit.Properties.AutoHeight = false;
            this.maxWindowEdit.Properties.DisplayFormat.FormatString = "G8";
            this.maxWindowEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.maxWindowEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.maxWindowEdit.Properties.Mask.EditMask = "f";
            this.maxWindowEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.maxWindowEdit.Properties.ReadOnly = true;
            this.maxWindowEdit.Size = new System.Drawing.Size(88, 18);
            this.maxWindowEdit.TabIndex = 77;
            this.maxWindowEdit.EditValueChanged += new System.EventHandler(this.maxWindowEdit_EditValueChanged);

            this.minWindowEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.minWindowEdit.EditValue = 0D;
            this.minWindowEdit.Enabled = false;
            this.minWindowEdit.Location = new System.Drawing.Point(12, 700);
            this.minWindowEdit.Name = "minWindowEdit";
            this.minWindowEdit.Properties.Appearance.Font = new System.Drawing.Font("Arial", 7.5F);
            this.minWindowEdit.Properties.Appearance.Options.UseFont = true;
            this.minWindowEdit.Properties.Appearance.Options.UseTextOptions = true;
            this.minWindowEdit.Properties.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.minWindowEdit.Properties.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            this.minWindowEdit.Properties.AutoHeight = false;
            this.minWindowEdit.Properties.DisplayFormat.FormatString = "G8";
            this.minWindowEdit.Properties.DisplayFormat.FormatType = DevExpress.Utils.FormatType.Custom;
            this.minWindowEdit.Properties.EditFormat.FormatType = DevExpress.Utils.FormatType.Numeric;
            this.minWindowEdit.Properties.Mask.EditMask = "f";
            this.minWindowEdit.Properties.Mask.MaskType = DevExpress.XtraEditors.Mask.MaskType.Numeric;
            this.minWindowEdit.Properties.ReadOnly = true;
            this.minWindowEdit.Size = new System.Drawing.Size(88, 18);
            this.minWindowEdit.TabIndex = 76;
            this.minWindowEdit.EditValueChanged += new System.EventHandler(this.minWindowEdit_EditValueChanged);

            this.lockButton.AllowFocus = false;
            this.lockButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.lockButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 9F);
            this.lockButton.Appearance.Options.UseFont = true;
            this.lockButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.False;
            this.lockButton.ImageOptions.Image = global::Mice.Properties.Resources.padlock;
            this.lockButton.Location = new System.Drawing.Point(116, 698);
            this.lockButton.Margin = new System.Windows.Forms.Padding(2, 3, 2, 3);
            this.lockButton.Name = "lockButton";
            this.lockButton.Size = new System.Drawing.Size(22, 22);
            this.lockButton.TabIndex = 81;
            this.lockButton.Text = "MI";
            this.lockButton.ToolTip = "Lock Window";
            this.lockButton.CheckedChanged += new System.EventHandler(this.lockButton_CheckedChanged);

            this.interpolationEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.interpolationEdit.EditValue = "Linear";
            this.interpolationEdit.Location = new System.Drawing.Point(135, 504);
            this.interpolationEdit.MenuManager = this.barManager;
            this.interpolationEdit.Name = "interpolationEdit";
            this.interpolationEdit.Properties.AllowFocused = false;
            this.interpolationEdit.Properties.AllowNullInput = DevExpress.Utils.DefaultBoolean.False;
            this.interpolationEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.interpolationEdit.Properties.Items.AddRange(new object[] { "Linear", "Cubic", "Nearest" });
            this.interpolationEdit.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.HideTextEditor;
            this.interpolationEdit.Size = new System.Drawing.Size(107, 20);
            this.interpolationEdit.TabIndex = 86;
            this.interpolationEdit.SelectedIndexChanged += new System.EventHandler(this.interpolationEdit_SelectedIndexChanged);

            this.viewportItemsTreeList.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.viewportItemsTreeList.Appearance.Caption.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.viewportItemsTreeList.Appearance.Caption.ForeColor = System.Drawing.Color.White;
            this.viewportItemsTreeList.Appearance.Caption.Options.UseFont = true;
            this.viewportItemsTreeList.Appearance.Caption.Options.UseForeColor = true;
            this.viewportItemsTreeList.Appearance.Row.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.viewportItemsTreeList.Appearance.Row.Options.UseFont = true;
            this.viewportItemsTreeList.Caption = "Viewport Items";
            this.viewportItemsTreeList.Columns.AddRange(new DevExpress.XtraTreeList.Columns.TreeListColumn[] {
                this.layerColumn,
                this.titleColumn,
                this.buttonColumn});
            this.viewportItemsTreeList.Font = new System.Drawing.Font("Segoe UI Semibold", 11F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Pixel);
            this.viewportItemsTreeList.Location = new System.Drawing.Point(5, 24);
            this.viewportItemsTreeList.Name = "viewportItemsTreeList";
            this.viewportItemsTreeList.OptionsBehavior.AutoChangeParent = false;
            this.viewportItemsTreeList.OptionsBehavior.AutoSelectAllInEditor = false;
            this.viewportItemsTreeList.OptionsBehavior.ReadOnly = true;
            this.viewportItemsTreeList.OptionsCustomization.AllowColumnMoving = false;
            this.viewportItemsTreeList.OptionsCustomization.AllowFilter = false;
            this.viewportItemsTreeList.OptionsCustomization.AllowQuickHideColumns = false;
            this.viewportItemsTreeList.OptionsCustomization.AllowSort = false;
            this.viewportItemsTreeList.OptionsDragAndDrop.DragNodesMode = DevExpress.XtraTreeList.DragNodesMode.Single;
            this.viewportItemsTreeList.OptionsDragAndDrop.ExpandNodeOnDrag = false;
            this.viewportItemsTreeList.OptionsFilter.AllowColumnMRUFilterList = false;
            this.viewportItemsTreeList.OptionsFilter.AllowFilterEditor = false;
            this.viewportItemsTreeList.OptionsFilter.AllowMRUFilterList = false;
            this.viewportItemsTreeList.OptionsFind.AllowFindPanel = false;
            this.viewportItemsTreeList.OptionsLayout.AddNewColumns = false;
            this.viewportItemsTreeList.OptionsMenu.EnableColumnMenu = false;
            this.viewportItemsTreeList.OptionsMenu.EnableFooterMenu = false;
            this.viewportItemsTreeList.OptionsMenu.ShowAutoFilterRowItem = false;
            this.viewportItemsTreeList.OptionsNavigation.AutoFocusNewNode = true;
            this.viewportItemsTreeList.OptionsNavigation.MoveOnEdit = false;
            this.viewportItemsTreeList.OptionsNavigation.UseBandsAdvHorzNavigation = false;
            this.viewportItemsTreeList.OptionsNavigation.UseBandsAdvVertNavigation = false;
            this.viewportItemsTreeList.OptionsSelection.EnableAppearanceFocusedCell = false;
            this.viewportItemsTreeList.OptionsView.FocusRectStyle = DevExpress.XtraTreeList.DrawFocusRectStyle.None;
            this.viewportItemsTreeList.OptionsView.ShowHorzLines = false;
            this.viewportItemsTreeList.OptionsView.ShowIndicator = false;
            this.viewportItemsTreeList.OptionsView.ShowRoot = false;
            this.viewportItemsTreeList.OptionsView.ShowVertLines = false;
            this.viewportItemsTreeList.ShowButtonMode = DevExpress.XtraTreeList.ShowButtonModeEnum.ShowAlways;
            this.viewportItemsTreeList.Size = new System.Drawing.Size(246, 400);
            this.viewportItemsTreeList.StateImageList = this.viewportItemsCollection;
            this.viewportItemsTreeList.TabIndex = 91;
            this.viewportItemsTreeList.BeforeDragNode += new DevExpress.XtraTreeList.BeforeDragNodeEventHandler(this.viewportItemsTreeList_BeforeDragNode);
            this.viewportItemsTreeList.FocusedNodeChanged += new DevExpress.XtraTreeList.FocusedNodeChangedEventHandler(this.viewportItemsTreeList_FocusedNodeChanged);
            this.viewportItemsTreeList.CustomDrawNodeCell += new DevExpress.XtraTreeList.CustomDrawNodeCellEventHandler(this.viewportItemsTreeList_CustomDrawNodeCell);
            this.viewportItemsTreeList.MouseUp += new System.Windows.Forms.MouseEventHandler(this.viewportItemsTreeList_MouseUp);

            this.layerColumn.AppearanceHeader.Font = new System.Drawing.Font("Segoe UI", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.layerColumn.AppearanceHeader.Options.UseFont = true;
            this.layerColumn.Caption = "Lyr";
            this.layerColumn.FieldName = "layer";
            this.layerColumn.MaxWidth = 20;
            this.layerColumn.Name = "layerColumn";
            this.layerColumn.OptionsColumn.AllowEdit = false;
            this.layerColumn.OptionsColumn.AllowFocus = false;
            this.layerColumn.OptionsColumn.AllowMove = false;
            this.layerColumn.OptionsColumn.AllowSize = false;
            this.layerColumn.OptionsColumn.ReadOnly = true;
            this.layerColumn.SortMode = DevExpress.XtraGrid.ColumnSortMode.Value;
            this.layerColumn.SortOrder = System.Windows.Forms.SortOrder.Descending;
            this.layerColumn.Visible = true;
            this.layerColumn.VisibleIndex = 0;
            this.layerColumn.Width = 20;

            this.titleColumn.AppearanceHeader.Font = new System.Drawing.Font("Segoe UI", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.titleColumn.AppearanceHeader.Options.UseFont = true;
            this.titleColumn.Caption = "Title";
            this.titleColumn.FieldName = "title";
            this.titleColumn.MinWidth = 34;
            this.titleColumn.Name = "titleColumn";
            this.titleColumn.OptionsColumn.AllowEdit = false;
            this.titleColumn.OptionsColumn.ReadOnly = true;
            this.titleColumn.Visible = true;
            this.titleColumn.VisibleIndex = 1;
            this.titleColumn.Width = 103;

            this.buttonColumn.AppearanceHeader.Font = new System.Drawing.Font("Segoe UI", 6.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.buttonColumn.AppearanceHeader.Options.UseFont = true;
            this.buttonColumn.Caption = "Actions";
            this.buttonColumn.FieldName = "buttons";
            this.buttonColumn.MinWidth = 75;
            this.buttonColumn.Name = "buttonColumn";
            this.buttonColumn.OptionsColumn.AllowMove = false;
            this.buttonColumn.OptionsColumn.FixedWidth = true;
            this.buttonColumn.OptionsColumn.ReadOnly = true;
            this.buttonColumn.Visible = true;
            this.buttonColumn.VisibleIndex = 2;
            this.buttonColumn.Width = 105;

            this.viewportItemsCollection.ImageStream = ((DevExpress.Utils.ImageCollectionStreamer)(resources.GetObject("viewportItemsCollection.ImageStream")));
            this.viewportItemsCollection.Images.SetKeyName(0, "eye.png");
            this.viewportItemsCollection.Images.SetKeyName(1, "arrow-with-circle-up.png");
            this.viewportItemsCollection.Images.SetKeyName(2, "arrow-with-circle-down.png");
            this.viewportItemsCollection.Images.SetKeyName(3, "circle-with-cross.png");
            this.viewportItemsCollection.Images.SetKeyName(4, "eye-with-line-white.png");
            this.viewportItemsCollection.Images.SetKeyName(5, "round-brush.png");
            this.viewportItemsCollection.InsertGalleryImage("save_16x16.png", "grayscaleimages/save/save_16x16.png", DevExpress.Images.ImageResourceCache.Default.GetImage("grayscaleimages/save/save_16x16.png"), 6);
            this.viewportItemsCollection.Images.SetKeyName(6, "save_16x16.png");

            this.paintRoundBrush.AllowFocus = false;
            this.paintRoundBrush.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.paintRoundBrush.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.paintRoundBrush.Appearance.Options.UseFont = true;
            this.paintRoundBrush.Enabled = false;
            this.paintRoundBrush.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.paintRoundBrush.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("paintRoundBrush.ImageOptions.Image")));
            this.paintRoundBrush.Location = new System.Drawing.Point(13, 430);
            this.paintRoundBrush.Name = "paintRoundBrush";
            this.paintRoundBrush.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.paintRoundBrush.Size = new System.Drawing.Size(22, 22);
            this.paintRoundBrush.TabIndex = 96;
            this.paintRoundBrush.ToolTip = "Brush";
            this.paintRoundBrush.CheckedChanged += new System.EventHandler(this.paintRoundBrush_CheckedChanged);

            this.viewportSelector.AllowDrop = true;
            this.viewportSelector.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.viewportSelector.Location = new System.Drawing.Point(3, 438);
            this.viewportSelector.Name = "viewportSelector";
            this.viewportSelector.Size = new System.Drawing.Size(126, 105);
            this.viewportSelector.TabIndex = 21;
            this.viewportSelector.Title = null;

            this.paintErase.AllowFocus = false;
            this.paintErase.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.paintErase.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.paintErase.Appearance.Options.UseFont = true;
            this.paintErase.Enabled = false;
            this.paintErase.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.paintErase.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("paintErase.ImageOptions.Image")));
            this.paintErase.Location = new System.Drawing.Point(59, 430);
            this.paintErase.Name = "paintErase";
            this.paintErase.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.paintErase.Size = new System.Drawing.Size(22, 22);
            this.paintErase.TabIndex = 97;
            this.paintErase.ToolTip = "Erase";
            this.paintErase.CheckedChanged += new System.EventHandler(this.paintErase_CheckedChanged);

            this.brushSizeSpinEdit.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.brushSizeSpinEdit.EditValue = new decimal(new int[] { 10, 0, 0, 0 });
            this.brushSizeSpinEdit.Location = new System.Drawing.Point(154, 430);
            this.brushSizeSpinEdit.MenuManager = this.barManager;
            this.brushSizeSpinEdit.Name = "brushSizeSpinEdit";
            this.brushSizeSpinEdit.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
                new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.brushSizeSpinEdit.Properties.EditValueChangedFiringMode = DevExpress.XtraEditors.Controls.EditValueChangedFiringMode.Default;
            this.brushSizeSpinEdit.Properties.MaxValue = new decimal(new int[] { 1215752192, 23, 0, 0 });
            this.brushSizeSpinEdit.Properties.MinValue = new decimal(new int[] { 10, 0, 0, 655360 });
            this.brushSizeSpinEdit.Size = new System.Drawing.Size(66, 20);
            this.brushSizeSpinEdit.TabIndex = 102;
            this.brushSizeSpinEdit.EditValueChanged += new System.EventHandler(this.brushSizeSpinEdit_EditValueChanged);

            this.labelControl7.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.labelControl7.Location = new System.Drawing.Point(226, 435);
            this.labelControl7.Name = "labelControl7";
            this.labelControl7.Size = new System.Drawing.Size(18, 13);
            this.labelControl7.TabIndex = 108;
            this.labelControl7.Text = "mm";

            this.itemsPopupMenu.LinksPersistInfo.AddRange(new DevExpress.XtraBars.LinkPersistInfo[] {
                new DevExpress.XtraBars.LinkPersistInfo(this.roiStatisticsButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.renameItemButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.convertToRoiButton),
                new DevExpress.XtraBars.LinkPersistInfo(this.quickExportMenu)});
            this.itemsPopupMenu.Manager = this.barManager;
            this.itemsPopupMenu.Name = "itemsPopupMenu";

            this.paintFillRegionGrow.AllowFocus = false;
            this.paintFillRegionGrow.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.paintFillRegionGrow.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.paintFillRegionGrow.Appearance.Options.UseFont = true;
            this.paintFillRegionGrow.Enabled = false;
            this.paintFillRegionGrow.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.paintFillRegionGrow.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("paintFillRegionGrow.ImageOptions.Image")));
            this.paintFillRegionGrow.Location = new System.Drawing.Point(105, 430);
            this.paintFillRegionGrow.Name = "paintFillRegionGrow";
            this.paintFillRegionGrow.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.paintFillRegionGrow.Size = new System.Drawing.Size(22, 22);
            this.paintFillRegionGrow.TabIndex = 113;
            this.paintFillRegionGrow.ToolTip = "Fill Region Grow";
            this.paintFillRegionGrow.CheckedChanged += new System.EventHandler(this.paintFillRegionGrow_CheckedChanged);

            this.interpolateButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.interpolateButton.Enabled = false;
            this.interpolateButton.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.interpolateButton.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("interpolateButton.ImageOptions.Image")));
            this.interpolateButton.Location = new System.Drawing.Point(82, 430);
            this.interpolateButton.Name = "interpolateButton";
            this.interpolateButton.Size = new System.Drawing.Size(22, 22);
            this.interpolateButton.TabIndex = 118;
            this.interpolateButton.ToolTip = "Interpolate In-between Slices";
            this.interpolateButton.Click += new System.EventHandler(this.interpolateButton_Click);

            this.paintSpline.AllowFocus = false;
            this.paintSpline.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.paintSpline.Appearance.Font = new System.Drawing.Font("Arial", 14F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Pixel);
            this.paintSpline.Appearance.Options.UseFont = true;
            this.paintSpline.Enabled = false;
            this.paintSpline.ImageOptions.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.paintSpline.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("paintSpline.ImageOptions.Image")));
            this.paintSpline.Location = new System.Drawing.Point(36, 430);
            this.paintSpline.Name = "paintSpline";
            this.paintSpline.ShowFocusRectangle = DevExpress.Utils.DefaultBoolean.False;
            this.paintSpline.Size = new System.Drawing.Size(22, 22);
            this.paintSpline.TabIndex = 123;
            this.paintSpline.ToolTip = "Brush";
            this.paintSpline.CheckedChanged += new System.EventHandler(this.paintSpline_CheckedChanged);

            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.viewportItemsTreeList);
            this.Controls.Add(this.paintSpline);
            this.Controls.Add(this.labelControl3);
            this.Controls.Add(this.interpolateButton);
            this.Controls.Add(this.paintFillRegionGrow);
            this.Controls.Add(this.labelControl7);
            this.Controls.Add(this.brushSizeSpinEdit);
            this.Controls.Add(this.paintErase);
            this.Controls.Add(this.paintRoundBrush);
            this.Controls.Add(this.interpolationEdit);
            this.Controls.Add(this.opacityEdit);
            this.Controls.Add(this.windowEdit);
            this.Controls.Add(this.lockButton);
            this.Controls.Add(this.maxWindowEdit);
            this.Controls.Add(this.labelControl6);
            this.Controls.Add(this.labelControl5);
            this.Controls.Add(this.playPingPongButton);
            this.Controls.Add(this.playReverseButton);
            this.Controls.Add(this.labelControl4);
            this.Controls.Add(this.minWindowEdit);
            this.Controls.Add(this.fpsEdit);
            this.Controls.Add(this.playSlicesButton);
            this.Controls.Add(this.playAllLayersButton);
            this.Controls.Add(this.playButton);
            this.Controls.Add(this.resetClipButton);
            this.Controls.Add(this.clipButton);
            this.Controls.Add(this.shadeButton);
            this.Controls.Add(this.glossControl);
            this.Controls.Add(this.timeLabel);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.renderPanelControl);
            this.Controls.Add(this.frameTrackBar);
            this.Controls.Add(this.viewportSelector);
            this.Controls.Add(this.colorEdit);
            this.Controls.Add(this.barDockControlLeft);
            this.Controls.Add(this.barDockControlRight);
            this.Controls.Add(this.barDockControlBottom);
            this.Controls.Add(this.barDockControlTop);
            this.Name = "VisualizationControl";
            this.Size = new System.Drawing.Size(1238, 878);
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.frameTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.barManager)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.renderPanelControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.glossControl.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.glossControl)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.fpsEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxWindowEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minWindowEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.interpolationEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewportItemsTreeList)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.viewportItemsCollection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.brushSizeSpinEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.itemsPopupMenu)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion Designer
    }
}
