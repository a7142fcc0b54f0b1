/*
 * Shows one 2D slice of an image output from a node in a VTK render window, with scroll bars for
 * slice and time, a window-level trackbar with a lock, and a colour map. SetNode fills the combo
 * with outputs whose type derives directly from Image4D, and selecting one runs Setup. Setup
 * clears the cache, sizes the scroll bars and the [z, t] slice cache, restores that output's
 * stored window, and then ResetView draws. DrawOutputImage converts the current slice on first
 * use, and UpdateImageData feeds it to vtkImageMapToColors, whose lookup table spans
 * windowMin..windowMax of the current map. Mouse moves pick a voxel for the readouts, user window
 * changes are saved per output ID in WindowDict, and the EnableDrawImage and EnableTrackWindow
 * flags hold off drawing and saving while Setup resets controls.
 */
using System;
using System.Globalization;
using System.Runtime.InteropServices;
using System.Collections.Generic;
using System.Windows.Forms;
using Kitware.VTK;
using Mice.Nodes;
using Mice.Types;
using Mice.Visualization;
using DevExpress.Utils;
using Mice.Forms;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using DevExpress.XtraBars.Docking;

namespace Mice.Controls
{
    #region - /* IMAGE OUTPUTS CONTROL */ -
    /// <summary>
    /// Outside design mode the constructor builds the VTK pipeline, and the window, colour map and
    /// drawing members all use it, so they rely on it having been built.
    /// </summary>
    internal class ImageOutputsControl : XtraUserControl
    {
        // Callbacks.
        public DockPanel Panel { get; set; }
        public delegate void ImageOutputsEvent(object sender, NodeIO io);
        /// <summary>
        /// Raised by Visualize with the NodeIO currently selected in the combo.
        /// </summary>
        public event ImageOutputsEvent VisualizeRequested;

        // Class variables.
        private ColorMap currentColorMap;
        /// <summary>
        /// Upper bound of the display window in image value units; the lookup table spreads the
        /// colour map across windowMin..windowMax.
        /// </summary>
        private double windowMax;
        /// <summary>
        /// Hosts the VTK render window and is docked to fill renderPanelControl.
        /// </summary>
        private RenderWindowControl windowControl;
        private vtkRenderer renderer;
        /// <summary>
        /// Turns the current slice's scalars into RGB through the lookup table; its input is
        /// swapped to a cached slice on each draw.
        /// </summary>
        private vtkImageMapToColors imageMapColors;
        /// <summary>
        /// Added to the renderer in Setup and removed with every other prop by ClearCache.
        /// </summary>
        private vtkImageActor imageActor;
        /// <summary>
        /// Cell picker that PickCords calls directly on each mouse move.
        /// </summary>
        private vtkCellPicker Picker;
        private vtkRenderWindowInteractor interactor;
        private double windowMin;
        /// <summary>
        /// Backing field for Enabled; it starts false, which matches the designer's disabled
        /// controls.
        /// </summary>
        private bool enabled;
        /// <summary>
        /// The combo's own item list, holding NodeIO objects, so SetNode and ClearCallbacks work on
        /// exactly what the combo shows.
        /// </summary>
        private ComboBoxItemCollection Collection;
        /// <summary>
        /// Holds Setup as a delegate so SetupCallback can pass it to Invoke.
        /// </summary>
        private Action setupAction;
        private vtkInteractorStyleImage Style2D;
        /// <summary>
        /// Zero-based x, y, z of the voxel from the last successful pick.
        /// </summary>
        private int[] PickedCords;
        /// <summary>
        /// Converted VTK images indexed [slice, time]; a null entry is not yet converted, and the
        /// whole array is null after ClearCache.
        /// </summary>
        private vtkImageData[,] cache;
        /// <summary>
        /// Minimum scalar of each converted slice, filled together with its cache entry and used
        /// when the window is unlocked.
        /// </summary>
        private double[,] cacheMin;
        private double[,] cacheMax;
        /// <summary>
        /// Saved window settings keyed by NodeIO.ID, so each output keeps its own window, lock and
        /// map.
        /// </summary>
        private Dictionary<string, WindowSetting> WindowDict;
        /// <summary>
        /// When false, TrackIOWindow saves nothing; Setup clears it while it resets controls.
        /// </summary>
        private bool EnableTrackWindow;
        /// <summary>
        /// When false, DrawOutputImage only renders; Setup clears it so scroll bar and trackbar
        /// events do not draw a half-built state.
        /// </summary>
        private bool EnableDrawImage;
        /// <summary>
        /// Receives a metadata page when the metadata icon is clicked.
        /// </summary>
        private MetadataViewerControl MetadataControl;
        private int[] pickedCordsTemp;
        /// <summary>
        /// Parametric position of the pick inside its cell, each component in 0..1.
        /// </summary>
        private double[] pCords;
        private double[] PickedWorldPosition;

        // Designer controls.
        private IContainer components;
        private SimpleButton visualizeButton;
        private LabelControl imageInfoLabel;
        private ComboBoxEdit imageOutputsComboBox;
        private LabelControl outputTLabel;
        private LabelControl outputZLabel;
        private LabelControl outputYLabel;
        private LabelControl outputXLabel;
        private LabelControl outputsTimeLabel;
        private LabelControl outputVLabel;
        /// <summary>
        /// Its Value is the zero-based slice index used to read cache.
        /// </summary>
        private DevExpress.XtraEditors.VScrollBar outputVScrollBar;
        /// <summary>
        /// Its Value is the zero-based time index used to read cache and TimeOffset.
        /// </summary>
        private DevExpress.XtraEditors.HScrollBar outputHScrollBar;
        private ToolTipController TipController;
        private PictureEdit colormapEdit;
        private SimpleButton colorMapButton;
        /// <summary>
        /// Both thumbs run over 0..10000 and act as fractions of the slice's value range while
        /// unlocked.
        /// </summary>
        private RangeTrackBarControl windowTrackBar;
        private TextEdit minWindowEdit;
        private TextEdit maxWindowEdit;
        /// <summary>
        /// When checked, the window comes from the text boxes and stays fixed across slices.
        /// </summary>
        private CheckButton lockButton;
        private PanelControl renderPanelControl;
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private LabelControl viewMetadataLabel;

        /// <summary>
        /// Gets and sets the current colormap.
        /// </summary>
        public ColorMap CurrentColorMap
        {
            get => currentColorMap;
            set
            {
                currentColorMap = value;
                // The lookup table is rebuilt so pixels map through the new map over the current
                // window.
                imageMapColors.SetLookupTable(value.GetFunction(windowMin, WindowMax));
                // The render shows the new colours at once; this setter saves no WindowSetting, so
                // callers such as colorMapButton_Click call TrackIOWindow themselves.
                windowControl.RenderWindow.Render();
            }
        }

        /// <summary>
        /// Gets and sets whether control is enabled.
        /// </summary>
        public bool Enabled
        {
            get => enabled;
            set
            {
                // The guard skips the work when the state is unchanged, so repeated assignments do
                // not reset labels.
                if (enabled != value)
                {
                    // The combo, buttons and icon labels simply follow the new state.
                    imageOutputsComboBox.Enabled = value;
                    visualizeButton.Enabled = value;
                    imageInfoLabel.Enabled = value;
                    viewMetadataLabel.Enabled = value;

                    colorMapButton.Enabled = value;
                    lockButton.Enabled = value;

                    // Disabling clears the readouts and window fields; enabling restores the edit
                    // boxes and trackbar according to the lock, which gives the trackbar control
                    // when unlocked and the text boxes when locked.
                    if (!value)
                    {
                        minWindowEdit.EditValue = 0.0;
                        maxWindowEdit.EditValue = "1";
                        outputXLabel.Text = "X: ";
                        outputYLabel.Text = "Y: ";
                        outputZLabel.Text = "Z: ";
                        outputTLabel.Text = "T: ";
                        outputVLabel.Text = "V: ";
                        outputVScrollBar.Enabled = value;
                        outputHScrollBar.Enabled = value;
                        windowTrackBar.Enabled = value;
                    }
                    if (value)
                    {
                        // Scroll bars are not switched on here; Setup enables them itself before
                        // it sets Enabled to true.
                        windowTrackBar.Enabled = !lockButton.Checked;
                        minWindowEdit.ReadOnly = !lockButton.Checked;
                        maxWindowEdit.ReadOnly = !lockButton.Checked;
                        minWindowEdit.Enabled = lockButton.Checked;
                        maxWindowEdit.Enabled = lockButton.Checked;
                    }
                    // The field changes last, after every control has been switched.
                    enabled = value;
                }
            }
        }

        /// <summary>
        /// Gets and sets the max level of the window.
        /// </summary>
        public double WindowMax
        {
            get => windowMax;
            set
            {
                // A max below the current min is rejected, but the text box is always rewritten so
                // invalid input reverts to the stored value.
                if (value >= windowMin)
                {
                    // Equal bounds pass the check. Example: with windowMin 10, assigning 10 is
                    // accepted, while assigning 5 skips this branch and the box shows the old max
                    // again.
                    windowMax = value;
                    // The table is rebuilt here but nothing renders; the next DrawOutputImage or
                    // Render shows the change.
                    imageMapColors.SetLookupTable(currentColorMap.GetFunction(windowMin, WindowMax));
                }
                // The text is written as 8 significant digits, so 1234.56789 shows as 1234.5679.
                maxWindowEdit.Text = FormatNumberString(windowMax, 8);
            }
        }

        /// <summary>
        /// Gets and sets the min level of the window.
        /// </summary>
        public double WindowMin
        {
            get => windowMin;
            set
            {
                // A min above the current max is rejected in the same way as in WindowMax.
                if (value <= windowMax)
                {
                    // Equal bounds are accepted, as in WindowMax.
                    windowMin = value;
                    imageMapColors.SetLookupTable(currentColorMap.GetFunction(windowMin, WindowMax));
                }
                minWindowEdit.Text = FormatNumberString(windowMin, 8);
            }
        }

        /// <summary>
        /// A snapshot of the window, trackbar thumbs, lock state and colour map for one output.
        /// </summary>
        class /* Window Setting */ WindowSetting
        {
            public double WindowMin { get; set; }
            public double WindowMax { get; set; }
            /// <summary>
            /// Thumb positions on the 0..10000 trackbar. They are restored as they are, so an
            /// unlocked window is worked out again from each slice's own range.
            /// </summary>
            public int TrackbarMin { get; set; }
            public int TrackbarMax { get; set; }
            public bool Locked { get; set; }
            public ColorMap Map { get; set; }

            public WindowSetting(double windowMin, double windowMax, int trackbarMin, int trackbarMax, bool locked, ColorMap map)
            {
                this.WindowMin = windowMin;
                this.WindowMax = windowMax;
                this.TrackbarMin = trackbarMin;
                this.TrackbarMax = trackbarMax;
                this.Locked = locked;
                this.Map = map;
            }
        } // end WindowSetting

        // vtkVariables.
        IntPtr data = Marshal.AllocHGlobal(3*sizeof(double));       // VTK ptr for picked world pos.
        /// <summary>
        /// Each buffer holds three values and is read back into managed arrays through Marshal.Copy
        /// in PickCords.
        /// </summary>
        IntPtr index = Marshal.AllocHGlobal(3*sizeof(int));         // VTK ptr for picked 3d index.
        IntPtr pccord = Marshal.AllocHGlobal(3 * sizeof(double));   // VTK ptr for picked parametric coords.

        /// <summary>
        /// Wires the combo and scroll bars. Outside design mode it also builds the chain
        /// placeholder data -&gt; imageMapColors -&gt; imageActor mapper, together with the
        /// interactor style and the picker.
        /// </summary>
        public ImageOutputsControl(MetadataViewerControl metadataViewerControl)
        {
            // Initalize first so we can use it as soon as possible.
            InitializeComponent();
            this.MetadataControl = metadataViewerControl;

            // Taking the combo's own item list means any item added here appears in the combo.
            Collection = imageOutputsComboBox.Properties.Items;
            imageOutputsComboBox.SelectedIndexChanged += SelectedIndexChanged;
            outputVScrollBar.ValueChanged += /* Scroll */ (sender, e) =>
            {
                DrawImageCallback(sender, e);
            };
            outputHScrollBar.ValueChanged += /* Scroll */ (sender, e) =>
            {
                DrawImageCallback(sender, e);
            };

            // The same delegate instance is reused for every Invoke from SetupCallback.
            setupAction = Setup;

            // Variables.
            currentColorMap = ColorMap.Gray;
            PickedCords = new int[3];

            WindowDict = new Dictionary<string, WindowSetting>();

            // Reused on every pick instead of allocating; see PickCords.
            pickedCordsTemp = new int[3];
            PickedCords = new int[3];
            pCords = new double[3];
            PickedWorldPosition = new double[3];

            // Disable VTK during design mode.
            if (!DesignMode)
            {
                /*
                Window Control
                */
                windowControl = new RenderWindowControl();
                windowControl.Dock = System.Windows.Forms.DockStyle.Fill;
                renderPanelControl.Controls.Add(windowControl);
                // Creates the control's handle before its RenderWindow is queried below for the
                // renderer and interactor.
                windowControl.CreateControl();

                Style2D = vtkInteractorStyleImage.New();
                // Wheel forward moves one slice down and wheel backward one slice up, both within
                // the scroll bar range.
                Style2D.MouseWheelForwardEvt += SliceDown;
                Style2D.MouseWheelBackwardEvt += SliceUp;
                Style2D.StartWindowLevelEvt += WindowLevelStart;
                Style2D.EndWindowLevelEvt += WindowLevelEnd;
                Style2D.WindowLevelEvt += WindowLevel;
                // MouseMove updates the X, Y, Z, T and V readouts from the voxel under the cursor.
                Style2D.MouseMoveEvt += MouseMove;

                vtkImageData imageData = vtkImageData.New();
                // Origin 0 with unit spacing and extent 0..1 on each axis gives a 2x2x2 volume.
                imageData.SetOrigin(0, 0, 0);
                imageData.SetSpacing(1.0, 1.0, 1.0);
                imageData.SetExtent(0, 1, 0, 1, 0, 1);
                // A small placeholder volume gives the pipeline a valid input before any output is
                // selected.
                imageData.AllocateScalars(10, 1);

                // The window's first renderer is used; the control makes no renderer of its own.
                renderer = windowControl.RenderWindow.GetRenderers().GetFirstRenderer();
                imageMapColors = vtkImageMapToColors.New();
                imageMapColors.SetInputData(imageData);
                // The mapper receives RGB colours, so the lookup table alone decides how scalar
                // values look.
                imageMapColors.SetOutputFormatToRGB();

                imageActor = vtkImageActor.New();
                imageActor.GetMapper().SetInputConnection(imageMapColors.GetOutputPort());
                // These calls set how the slice mapper draws: BorderOn draws the edge voxels in
                // full and SliceFacesCameraOn keeps the slice plane facing the camera.
                imageActor.GetMapper().BorderOn();
                imageActor.GetMapper().SliceFacesCameraOn();

                interactor = windowControl.RenderWindow.GetInteractor();
                // Rendering is driven through RenderEvent so every interactor render goes through
                // the control's own Render.
                interactor.SetEnableRender(false);
                interactor.RenderEvt += RenderEvent;
                Picker = vtkCellPicker.New();

                renderer.SetBackground(0.145, 0.145, 0.149);

                interactor.SetInteractorStyle(Style2D);
                // This is the same picker that PickCords calls directly.
                interactor.SetPicker(Picker);

                // The properties build the first lookup table. WindowMax is set before WindowMin
                // so each value passes its bound check: with both at 0, max 1 is accepted, and
                // then min 0 <= 1 is accepted.
                CurrentColorMap = ColorMap.Gray;
                WindowMax = 1.0;
                WindowMin = 0.0;
                // Draws the swatch for the starting gray map.
                UpdateColorMapImage();

                // Parallel projection shows slices without perspective; the roll and azimuth
                // orient the image for display.
                renderer.GetActiveCamera().ParallelProjectionOn();
                renderer.GetActiveCamera().Roll(180);
                renderer.GetActiveCamera().Azimuth(180);
                // Linear interpolation blends neighbouring voxels when the view is zoomed in.
                imageActor.GetProperty().SetInterpolationTypeToLinear();
            } // end if
        } // end Constructor

        /// <summary>
        /// Slices image up by 1 Z,
        /// </summary>
        private void SliceUp(object sender, EventArgs e)
        {
            // Mouse wheel steps Z within the scroll bar range; changing Value raises ValueChanged,
            // which redraws.
            if (outputVScrollBar.Enabled && outputVScrollBar.Value < outputVScrollBar.Maximum)
            {
                outputVScrollBar.Value = outputVScrollBar.Value + 1;
                outputVLabel.Text = "V: ";
            }
        }

        /// <summary>
        /// Slices image down by 1 Z,
        /// </summary>
        private void SliceDown(object sender, EventArgs e)
        {
            // This mirrors SliceUp in the other direction, with slice 0 as the lower stop.
            if (outputVScrollBar.Enabled && outputVScrollBar.Value > 0)
            {
                outputVScrollBar.Value = outputVScrollBar.Value - 1;
                outputVLabel.Text = "V: ";
            }
        }

        /// <summary>
        /// Window level handlers.
        /// </summary>
        private void WindowLevelStart(object sender, EventArgs e)
        {
        }
        private void WindowLevelEnd(object sender, EventArgs e)
        {
        }
        private void WindowLevel(object sender, EventArgs e)
        {

        }
        private void EndPick(object sender, EventArgs e)
        {
        }

        private void RenderEvent(vtkObject sender, vtkObjectEventArgs e)
        {
            Render();
        }

        /// <summary>
        /// Renders the whole window; every draw path ends here after the pipeline input or lookup
        /// table changes.
        /// </summary>
        public void Render()
        {
            windowControl.RenderWindow.Render();
        }

        /// <summary>
        /// Picks at display position pos in renderer and, on a hit, stores the nearest voxel's
        /// zero-based x, y, z in PickedCords; the result says whether the pick counts.
        /// </summary>
        public bool PickCords(int[] pos, vtkRenderer renderer)
        {
            Picker.Pick(pos[0], pos[1], 0, renderer);
            // Slice and time come from the scroll bars and not from the pick, because only the
            // shown slice is in the pipeline.
            int z = outputVScrollBar.Value;
            int t = outputHScrollBar.Value;

            // A pick counts only if it hit a cell and the current slice has been converted; cache
            // is indexed [z, t] with the scroll bar values, so both must be in range of the arrays
            // built in Setup.
            bool pick = (Picker.GetCellId() >= 0) && (cache[z, t] != null);
            if (pick) 
            { 
                // The three unmanaged buffers are allocated once per control and reused on every
                // pick to avoid allocating on each mouse move.
                Picker.GetPickPosition(data);
                // Converts the picked world point into the cached slice's cell index, written to
                // index, and its 0..1 fraction inside that cell, written to pccord.
                cache[z,t].ComputeStructuredCoordinates(data, index, pccord);

                Marshal.Copy(index, pickedCordsTemp, 0, 3);
                Marshal.Copy(pccord, pCords, 0, 3);
                Marshal.Copy(data, PickedWorldPosition, 0, 3);

                // Structured coordinates give the cell's lower corner plus a 0..1 fraction inside
                // it; rounding the fraction up past 0.5 picks the nearest voxel. Example: index 4
                // with fraction 0.7 reads voxel 5.
                if (pCords[0] > 0.5) pickedCordsTemp[0]++;
                if (pCords[1] > 0.5) pickedCordsTemp[1]++;
                if (pCords[2] > 0.5) pickedCordsTemp[2]++;
                // PickedCords now shares the same array as pickedCordsTemp, so later picks
                // overwrite it in place.
                PickedCords = pickedCordsTemp;
            }
            return pick;
        }

        private void MouseMove(object sender, EventArgs e)
        {
            // The base style handling runs first so panning and window-level dragging still work
            // while the readout updates.
            Style2D.OnMouseMove();
            // Nothing is shown until an output is selected, and a failed pick leaves the earlier
            // readouts in place.
            if (imageOutputsComboBox.SelectedItem != null)
            {
                int[] pos = interactor.GetEventPosition();
                if (PickCords(pos, renderer))
                {
                    NodeIO value = (NodeIO)imageOutputsComboBox.SelectedItem;
                    int z = outputVScrollBar.Value;
                    int t = outputHScrollBar.Value;
                    // Only x and y come from the pick; Z is the scroll bar value, because the
                    // shown image is a single plane.
                    int x = PickedCords[0];
                    int y = PickedCords[1];

                    if (value != null && !value.IsNullValue())
                    {
                        if (value.ValueType == typeof(Image4DFloat)) // Real Float
                        {
                            Image4DFloat image = value.GetValue<Image4DFloat>();
                            // The time label uses the offset of the current time point.
                            outputsTimeLabel.Text = image.TimeOffset[t].ToString(@"hh\:mm\:ss\.ff");
                            outputVLabel.Text = "V: " + FormatNumberString(image[x, y, z, t], 8);
                        }
                        else if (value.ValueType == typeof(Image4DBool)) // Real Bool
                        {
                            Image4DBool image = value.GetValue<Image4DBool>();
                            outputsTimeLabel.Text = image.TimeOffset[t].ToString(@"hh\:mm\:ss\.ff");
                            outputVLabel.Text = "V: " + (image[x, y, z, t] ? "True" : "False");
                        }
                        else if (value.ValueType == typeof(Image4DVector3)) // Vector3
                        {
                            Image4DVector3 image = value.GetValue<Image4DVector3>();
                            outputsTimeLabel.Text = image.TimeOffset[t].ToString(@"hh\:mm\:ss\.ff");
                            // Vector images show the length of the vector at the voxel.
                            outputVLabel.Text = "Norm: " + FormatNumberString(image[x, y, z, t].Norm(), 8) + " mm";
                        }
                        else if (value.ValueType == typeof(RTStruct)) // IVF
                        {
                            RTStruct image = value.GetValue<RTStruct>();
                            // For an RTStruct only the time label is reset; the V label keeps its
                            // earlier text.
                            outputsTimeLabel.Text = "00:00:00.00";
                        }
                        else if (value.ValueType == typeof(Image4DComplex)) // Complex
                        {
                            Image4DComplex image = value.GetValue<Image4DComplex>();
                            outputsTimeLabel.Text = image.TimeOffset[t].ToString(@"hh\:mm\:ss\.ff");
                            outputVLabel.Text = "Re: " + FormatNumberString(image[x, y, z, t].Real, 8) + " Im: " + FormatNumberString(image[x,y,z,t].Imaginary, 8);
                        }
                        // Indices are shown one-based.
                        outputXLabel.Text = "X: " + (x + 1).ToString();
                        outputYLabel.Text = "Y: " + (y + 1).ToString();
                        outputZLabel.Text = "Z: " + (z + 1).ToString();
                        outputTLabel.Text = "T: " + (t + 1).ToString();
                    }
                }
            }
        }

        /// <summary>
        /// Draws the current map as a bitmap the size of the swatch; the null checks let this run
        /// before the swatch or the map exists.
        /// </summary>
        private void UpdateColorMapImage()
        {
            if (colormapEdit != null && CurrentColorMap != null)
            {
                colormapEdit.Image = CurrentColorMap.GenerateBitmap(colormapEdit.Width, colormapEdit.Height);
            }
        }

        /// <summary>
        /// Applies the setting saved for io's ID, or the defaults when nothing has been saved yet.
        /// </summary>
        private void SetupTrackedIOWindow(NodeIO io)
        {
            if (WindowDict.ContainsKey(io.ID))
            {
                SetWindowSetting(WindowDict[io.ID]);
            }
            else
            {
                SetDefaultWindowSetting();
            }
        }

        private void SetWindowSetting(WindowSetting setting)
        {
            // Setting the trackbar raises its change handler. Setup calls this method with drawing
            // and saving switched off, so that handler neither draws nor saves.
            windowTrackBar.Value = new TrackBarRange(setting.TrackbarMin, setting.TrackbarMax);
            // Backing fields are set directly so the min <= max checks of the properties cannot
            // reject a stored pair when the old window differs.
            windowMin = setting.WindowMin;
            windowMax = setting.WindowMax;

            minWindowEdit.Text = FormatNumberString(windowMin, 8);
            maxWindowEdit.Text = FormatNumberString(windowMax, 8);
            // Changing the lock raises lockButton_CheckedChanged, which switches the edits and
            // trackbar; its draw and save are also held off during Setup.
            lockButton.Checked = setting.Locked;

            // The stored map is restored before the lookup table is rebuilt, so the table uses
            // both the restored map and window.
            if (currentColorMap != setting.Map)
            {
                currentColorMap = setting.Map;
                UpdateColorMapImage();
            }
            imageMapColors.SetLookupTable(currentColorMap.GetFunction(windowMin, WindowMax));
        }

        private void SetDefaultWindowSetting()
        {
            // Clearing the lock makes the next draw work out the window from each slice's own
            // range.
            lockButton.Checked = false;
            outputXLabel.Text = "X: ";
            outputYLabel.Text = "Y: ";
            outputVLabel.Text = "V: ";
            // An output with no stored setting starts with the whole value range visible and the
            // window unlocked.
            windowTrackBar.Value = new TrackBarRange(0, windowTrackBar.Properties.Maximum);

            // A map named Gray is left in place, and any other map is replaced with ColorMap.Gray.
            // The lookup table is rebuilt on the next unlocked UpdateImageData through WindowMax
            // and WindowMin.
            if (currentColorMap.Name != "Gray")
            {
                currentColorMap = ColorMap.Gray;
                UpdateColorMapImage();
            }
        }

        /// <summary>
        /// Runs when the selection changes and, through SetupCallback, when the selected output
        /// raises AfterReady, so it has to cope with an output that has no value yet.
        /// </summary>
        private void Setup()
        {
            // ClearCache also removes the actor, which is added back below only for an output that
            // holds an image.
            ClearCache();
            if (imageOutputsComboBox.SelectedItem != null)
            {
                // Tracking and drawing are switched off while the scroll bars and trackbar are
                // reset, so their change events neither redraw a half-built state nor overwrite
                // the stored setting of the new output.
                EnableTrackWindow = false;
                EnableDrawImage = false;

                NodeIO value = (NodeIO)imageOutputsComboBox.SelectedItem;
                // Handlers are removed from every listed output before adding one to the selected
                // output, so only that output triggers a rebuild when it becomes ready.
                ClearCallbacks();
                value.AfterReady += SetupCallback;

                // A value is drawn only when its type derives directly from Image4D and is not
                // null; a null value takes the branch below instead.
                if (value.ValueType.BaseType == typeof(Image4D) && !value.IsNullValue())
                {
                    Image4D image = value.GetValue<Image4D>();
                    // The info icon's tooltip uses the image name as its title and the image's
                    // ToString text, in a fixed-width font, as its body.
                    SuperToolTip tip = new SuperToolTip();
                    SuperToolTipSetupArgs args = new SuperToolTipSetupArgs();
                    args.Title.Text = image.Name;
                    args.Contents.Text = image.ToString();
                    args.Contents.Font = new Font("Consolas", 11f, FontStyle.Regular, GraphicsUnit.Pixel);
                    tip.Setup(args);
                    imageInfoLabel.SuperTip = tip;

                    // BeginUpdate and EndUpdate group the range and value changes on both bars.
                    outputVScrollBar.BeginUpdate();
                    outputHScrollBar.BeginUpdate();
                    // Setting Maximum to SizeZ - 1 makes Value a zero-based slice index; a
                    // 20-slice image gives 0..19.
                    outputVScrollBar.Maximum = image.SizeZ - 1;
                    outputVScrollBar.Enabled = true;


                    // Each slice and time point is converted to VTK image data lazily on first
                    // draw and kept here with its value range, so the arrays must match the
                    // image's Z and T sizes.
                    cache = new vtkImageData[image.SizeZ, image.SizeT];
                    cacheMin = new double[image.SizeZ, image.SizeT];
                    cacheMax = new double[image.SizeZ, image.SizeT];

                    // The old slice index may exceed the new image's size, so it is reset before
                    // any draw reads cache with it.
                    if (outputVScrollBar.Maximum < outputVScrollBar.Value)
                    {
                        outputVScrollBar.Value = 0;
                    }

                    if (image.SizeT > 0)
                    {
                        if (image.SizeT-1 < outputHScrollBar.Value)
                        {
                            outputHScrollBar.Value = 0;
                        }

                        // Maximum is SizeT - 1 so Value is a zero-based time index; with no time
                        // points the bar is disabled and held at 0.
                        outputHScrollBar.Maximum = image.SizeT - 1;
                        outputHScrollBar.Enabled = true;
                    }
                    else
                    {
                        outputHScrollBar.Maximum = 1;
                        outputHScrollBar.Value = 0;
                        outputHScrollBar.Enabled = false;
                    }

                    outputHScrollBar.EndUpdate();
                    outputVScrollBar.EndUpdate();

                    renderer.AddActor(imageActor);

                    // The saved window is applied only after the scroll bars and cache are ready
                    // for this image.
                    SetupTrackedIOWindow(value);

                    // Enabled then sets the edits and trackbar from the restored lock state.
                    Enabled = true;
                }
                else if (value.IsNullValue())
                {
                    // A null value disables the controls, including the combo, and holds both bars
                    // at 0. The AfterReady handler added above runs Setup again when the output
                    // raises that event.
                    Enabled = false;

                    outputVScrollBar.BeginUpdate();
                    outputHScrollBar.BeginUpdate();
                    outputVScrollBar.Maximum = 1;
                    outputVScrollBar.Value = 0;
                    outputVScrollBar.Enabled = false;
                    outputHScrollBar.Maximum = 1;
                    outputHScrollBar.Value = 0;
                    outputHScrollBar.Enabled = false;
                    outputHScrollBar.EndUpdate();
                    outputVScrollBar.EndUpdate();
                }

                // The flags are switched back on before ResetView, so its draws and later user
                // changes take effect.
                EnableTrackWindow = true;
                EnableDrawImage = true;
            }
            // Runs even with no selection so the view is redrawn and the camera reset after the
            // cache was cleared.
            ResetView();
        }

        private void ResetView()                        // Set default camera position and zoom.
        {
            // Drawing first gives the actor bounds for ResetCamera to fit; the second draw renders
            // with the fitted camera.
            DrawOutputImage();
            renderer.ResetCamera();
            renderer.ResetCameraClippingRange();
            // Zoom 1.4 enlarges the fitted view by 40 percent.
            renderer.GetActiveCamera().Zoom(1.4);
            DrawOutputImage();
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            Setup();
        }

        /// <summary>
        /// Formats n with nd significant digits in invariant culture, so the decimal point is
        /// always a period; for example (0.123456789, 8) gives 0.12345679.
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }

        private void ImageMouseLeave(object sender, EventArgs e)
        {
            DisableXYV();
        }

        private void DisableXYV()
        {
            outputXLabel.Text = "X: 1";
            outputYLabel.Text = "Y: 1";
            outputVLabel.Text = "V: 0";
        }

        /// <summary>
        /// Shows slice Z at time T of the selected output, converting and caching the slice on
        /// first use, and then renders; when drawing is off or no cache exists it only renders.
        /// </summary>
        private void DrawOutputImage()
        {
            // cache is null after ClearCache until Setup builds it for an image, which keeps draws
            // from indexing an array sized for another image.
            if (EnableDrawImage && imageOutputsComboBox.SelectedItem != null && cache != null && cache.Length > 0)
            {
                NodeIO value = (NodeIO)imageOutputsComboBox.SelectedItem;
                if (!value.IsNullValue())
                {
                    // The scroll bar values index cache directly, so Setup must have sized cache
                    // to match the current image.
                    int Z = outputVScrollBar.Value;
                    int T = outputHScrollBar.Value;


                    if (value.ValueType == typeof(Image4DFloat)) // Real Float
                    {
                        Image4DFloat image = value.GetValue<Image4DFloat>();
                        outputZLabel.Text = "Z: " + (Z + 1).ToString();
                        outputTLabel.Text = "T: " + (T + 1).ToString();
                        outputsTimeLabel.Text = image.TimeOffset[T].ToString(@"hh\:mm\:ss\.ff");

                        if (cache[Z, T] == null)
                        {
                            // The conversion also returns this slice's min and max, used to scale
                            // the trackbar window.
                            cache[Z, T] = Image4D.ToVTKImageData(image, Z, T, out cacheMin[Z, T], out cacheMax[Z, T]);
                        }

                        UpdateImageData(Z, T, cacheMin[Z, T], cacheMax[Z, T]);
                    }
                    else if (value.ValueType == typeof(Image4DBool)) // Real Bool
                    {
                        Image4DBool image = value.GetValue<Image4DBool>();
                        outputZLabel.Text = "Z: " + (Z + 1).ToString();
                        outputTLabel.Text = "T: " + (T + 1).ToString();
                        outputsTimeLabel.Text = image.TimeOffset[T].ToString(@"hh\:mm\:ss\.ff");

                        if (cache[Z, T] == null)
                        {
                            // The Boolean conversion reports no range, so cacheMin and cacheMax
                            // stay 0 for these slices.
                            cache[Z, T] = Image4D.ToVTKImageData(image, Z, T);
                        }

                        // Boolean slices always use a 0..1 range.
                        UpdateImageData(Z, T, 0, 1);
                    }
                    else if (value.ValueType == typeof(Image4DVector3)) // Vector3D
                    {
                        Image4DVector3 image = value.GetValue<Image4DVector3>();
                        outputZLabel.Text = "Z: " + (Z + 1).ToString();
                        outputTLabel.Text = "T: " + (T + 1).ToString();
                        outputsTimeLabel.Text = image.TimeOffset[T].ToString(@"hh\:mm\:ss\.ff");

                        if (cache[Z, T] == null)
                        {
                            cache[Z, T] = Image4D.ToVTKImageData(image, Z, T, out cacheMin[Z, T], out cacheMax[Z, T]);
                        }

                        UpdateImageData(Z, T, cacheMin[Z, T], cacheMax[Z, T]);
                    }
                    else if (value.ValueType == typeof(RTStruct)) // IVF
                    {
                        RTStruct image = value.GetValue<RTStruct>();
                        // An RTStruct is not converted: no cache entry is made and UpdateImageData
                        // is not called, so only the labels change.
                        outputZLabel.Text = "Z: " + 0;
                        outputTLabel.Text = "T: " + 0;
                        outputsTimeLabel.Text = "00:00:00.00";
                    }
                    else if (value.ValueType == typeof(Image4DComplex)) // Complex
                    {
                        Image4DComplex image = value.GetValue<Image4DComplex>();
                        outputZLabel.Text = "Z: " + (Z + 1).ToString();
                        outputTLabel.Text = "T: " + (T + 1).ToString();
                        outputsTimeLabel.Text = image.TimeOffset[T].ToString(@"hh\:mm\:ss\.ff");

                        if (cache[Z, T] == null)
                        {
                            cache[Z, T] = Image4D.ToVTKImageData(image, Z, T, out cacheMin[Z, T], out cacheMax[Z, T]);
                        }

                        UpdateImageData(Z, T, cacheMin[Z, T], cacheMax[Z, T]);
                    }
                    else
                    {
                        // Any other value type holds both bars at 0 and disables the controls.
                        outputVScrollBar.BeginUpdate();
                        outputHScrollBar.BeginUpdate();
                        outputVScrollBar.Maximum = 1;
                        outputVScrollBar.Value = 0;
                        outputVScrollBar.Enabled = false;
                        outputHScrollBar.Maximum = 1;
                        outputHScrollBar.Value = 0;
                        outputHScrollBar.Enabled = false;
                        outputHScrollBar.EndUpdate();
                        outputVScrollBar.EndUpdate();

                        Enabled = false;
                    }
                }
            }
            // Rendering happens in every case, so a cleared or unchanged view is still refreshed.
            Render();
        }

        /// <summary>
        /// Drops every converted slice and detaches all props, so Setup has to add the actor back
        /// and build a new cache.
        /// </summary>
        private void ClearCache()
        {
            // renderer is null in design mode, where the pipeline is not built.
            if (renderer != null)
            {
                // The render window's context is made current before props and input are dropped.
                renderer.GetRenderWindow().MakeCurrent();
                renderer.RemoveAllViewProps();
                // Removing the input releases the mapper's reference to the old slice before the
                // cache array is dropped.
                imageMapColors.SetInputData(null);
                cache = null;
                Render();
            }
        }

        private void UpdateImageData(int z, int t, double rangeMin, double rangeMax)
        {
            // When locked, the window stays where the user typed it and only the slice changes;
            // unlocked, the window is recomputed from this slice's own min and max on every draw.
            if (lockButton.Checked)
            {
                // Locked: only the input switches to the cached slice, and the lookup table built
                // from the typed window stays.
                imageMapColors.SetInputData(cache[z, t]);
            }
            else
            {
                double range = rangeMax - rangeMin;
                // The trackbar runs 0..10000, so its thumbs are fractions of the slice's value
                // range. Example: range 0..200 with thumbs at 2500 and 7500 gives a window of
                // 50..150.
                windowMin = rangeMin + ((double)windowTrackBar.Value.Minimum / (double)10000) * range;
                // windowMin is set directly first so that WindowMax checks against the new min;
                // WindowMin is then assigned through the property to rebuild the table and rewrite
                // the box. Example: old 50..60, new 100..200; with the field at 100, max 200
                // passes, then 100 <= 200 passes.
                WindowMax = rangeMin + ((double)windowTrackBar.Value.Maximum / (double)10000) * range;
                WindowMin = windowMin;
                imageMapColors.SetInputData(cache[z, t]);
            }
        }

        /// <summary>
        /// Lists the node's outputs whose type derives directly from Image4D and selects the first
        /// one. With a null node or no such output, it clears the view and disables the control.
        /// </summary>
        public void SetNode(Node node)
        {
            // Handlers are removed from the outgoing outputs while they are still in Collection,
            // because ClearCallbacks walks that list.
            ClearCallbacks();            
            Collection.BeginUpdate();
            Collection.Clear();
            // Only outputs whose type derives directly from Image4D are listed.
            if (node != null && node.Outputs.Values.Count > 0)
            {
                foreach (NodeIO nodeIO in node.Outputs.Values)
                {
                    if (nodeIO.ValueType.BaseType == typeof(Image4D))
                    {
                        Collection.Add(nodeIO);
                        nodeIO.IsNullValue();          
                    }
                }
            }
            if (Collection.Count > 0)
            {
                // Selecting index 0 raises SelectedIndexChanged, which runs Setup for the first
                // image output.
                imageOutputsComboBox.SelectedIndex = 0;
                Panel.ImageIndex = 3;
            }
            else
            {
                ClearCache();
                // Index -1 leaves nothing selected, so later draws and picks do nothing.
                imageOutputsComboBox.SelectedIndex = -1;
                Panel.ImageIndex = -1;
                Enabled = false;
            }
            Collection.EndUpdate();
        }

        private void DrawImageCallback(object sender, EventArgs e)
        {
            DrawOutputImage();
            // The readouts are blanked after the redraw because they describe a voxel of the
            // earlier slice or time.
            outputXLabel.Text = "X: ";
            outputYLabel.Text = "Y: ";
            outputVLabel.Text = "V: ";
        }

        private void SetupCallback(object sender, EventArgs e)
        {                      
            // AfterReady may be raised off the UI thread, so Setup is marshalled to it through
            // Invoke.
            if (!InvokeRequired)
            {
                Setup();
            }
            else
            {
                Invoke(setupAction);
            }
        }

        /// <summary>
        /// Removes SetupCallback from every output now listed; removing a handler that was never
        /// added does nothing.
        /// </summary>
        public void ClearCallbacks()
        {
            foreach (var item in Collection)
            {
                (item as NodeIO).AfterReady -= SetupCallback;
            }
        }

        private void visualizeButtonClick(object sender, EventArgs e)
        {
            Visualize();
        }

        /// <summary>
        /// Raises VisualizeRequested with the selected output; with no handler or no selection
        /// nothing happens.
        /// </summary>
        public void Visualize()
        {
            if (VisualizeRequested != null && imageOutputsComboBox.SelectedItem != null)
            {               
                VisualizeRequested(this, imageOutputsComboBox.SelectedItem as NodeIO);
            }
        }

        private void colormapEdit_SizeChanged(object sender, EventArgs e)
        {
            UpdateColorMapImage();
        }

        private void colorMapButton_Click(object sender, EventArgs e)
        {
            ColorMapForm colorMapForm = new ColorMapForm();
            colorMapForm.StartPosition = FormStartPosition.CenterScreen;
            // Cancelling the dialog leaves the map and the saved setting unchanged.
            if (colorMapForm.ShowDialog() == DialogResult.OK)
            {
                // Setting the property rebuilds the lookup table and renders; the swatch and the
                // stored setting are then updated.
                CurrentColorMap = colorMapForm.GetSelectedMap();
                UpdateColorMapImage();
                TrackIOWindow();
            }
        }

        /// <summary>
        /// Saves the current window, thumbs, lock and map for the selected output. It runs after
        /// each user change and is skipped while Setup resets controls.
        /// </summary>
        private void TrackIOWindow()
        {
            if (EnableTrackWindow && imageOutputsComboBox.SelectedItem != null)
            {
                NodeIO io = (NodeIO)imageOutputsComboBox.SelectedItem;
                if (!WindowDict.ContainsKey(io.ID))
                {
                    // The stored settings are capped at 10000 entries by dropping keys from the
                    // front before adding a new one.
                    while (WindowDict.Count > 9999)
                    {
                        WindowDict.Remove(WindowDict.Keys.First());
                    }
                    // Settings are keyed by the output's ID, so returning to an output restores
                    // its window, lock state and colour map.
                    WindowDict.Add(io.ID, new WindowSetting(windowMin, windowMax, windowTrackBar.Value.Minimum, windowTrackBar.Value.Maximum, lockButton.Checked, currentColorMap));
                }
                else
                {
                    WindowDict[io.ID] = new WindowSetting(windowMin, windowMax, windowTrackBar.Value.Minimum, windowTrackBar.Value.Maximum, lockButton.Checked, currentColorMap);
                }
            }
        }

        /// <summary>
        /// Moving the thumbs redraws with a window worked out from the slice range, then saves the
        /// new thumbs.
        /// </summary>
        private void windowTrackBar_ValueChanged(object sender, EventArgs e)
        {
            DrawOutputImage();
            TrackIOWindow();
        }

        /// <summary>
        /// Locking gives the window to the text boxes and unlocking gives it back to the trackbar;
        /// the redraw then keeps the typed window or works it out again.
        /// </summary>
        private void lockButton_CheckedChanged(object sender, EventArgs e)
        {
            minWindowEdit.ReadOnly = !lockButton.Checked;
            maxWindowEdit.ReadOnly = !lockButton.Checked;
            minWindowEdit.Enabled = lockButton.Checked;
            maxWindowEdit.Enabled = lockButton.Checked;
            windowTrackBar.Enabled = !lockButton.Checked;
            DrawOutputImage();
            TrackIOWindow();
        }

        private void minWindowEdit_EditValueChanged(object sender, EventArgs e)
        {
            // The box is read-only while unlocked, which also keeps programmatic text updates from
            // feeding back into the window.
            if (!minWindowEdit.ReadOnly)
            {
                // On a parse failure the box is refilled with the current value instead of leaving
                // unparsable text.
                if (double.TryParse(minWindowEdit.EditValue.ToString(), out double windowMin))
                {
                    WindowMin = windowMin;
                }
                else
                {
                    minWindowEdit.Text = FormatNumberString(this.windowMin, 8);
                }
                DrawOutputImage();
                TrackIOWindow();
            }
        }

        /// <summary>
        /// Same handling as minWindowEdit_EditValueChanged, applied to the upper bound.
        /// </summary>
        private void maxWindowEdit_EditValueChanged(object sender, EventArgs e)
        {
            if (!maxWindowEdit.ReadOnly)
            {
                if (double.TryParse(maxWindowEdit.EditValue.ToString(), out double windowMax))
                {
                    WindowMax = windowMax;
                }
                else
                {
                    maxWindowEdit.Text = FormatNumberString(this.windowMax, 8);
                }
                DrawOutputImage();
                TrackIOWindow();
            }
        }

        /// <summary>
        /// Opens a metadata page only for a non-null value whose type derives from Image4D.
        /// </summary>
        private void ViewMetadataLabel_Click(object sender, EventArgs e)
        {
            NodeIO io = (NodeIO)imageOutputsComboBox.SelectedItem;
            if (io != null && !io.IsNullValue() && io.IsBaseType<Image4D>())
            {
                MetadataControl.AddPage(io.GetValue<Image4D>());
            }
        }

        /// <summary>
        /// Disposes the designer's component container before the base class disposes.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: the trackbar spans 0..10000 with both thumbs at the ends, and the
        /// window edits start read-only and disabled. Handlers for the trackbar, edits, lock,
        /// colour map button, swatch resize, visualize button and metadata icon are attached here.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(ImageOutputsControl));
            this.visualizeButton = new DevExpress.XtraEditors.SimpleButton();
            this.imageInfoLabel = new DevExpress.XtraEditors.LabelControl();
            this.TipController = new DevExpress.Utils.ToolTipController(this.components);
            this.imageOutputsComboBox = new DevExpress.XtraEditors.ComboBoxEdit();
            this.outputTLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputZLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputYLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputXLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputsTimeLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputVLabel = new DevExpress.XtraEditors.LabelControl();
            this.outputVScrollBar = new DevExpress.XtraEditors.VScrollBar();
            this.outputHScrollBar = new DevExpress.XtraEditors.HScrollBar();
            this.colormapEdit = new DevExpress.XtraEditors.PictureEdit();
            this.colorMapButton = new DevExpress.XtraEditors.SimpleButton();
            this.windowTrackBar = new DevExpress.XtraEditors.RangeTrackBarControl();
            this.minWindowEdit = new DevExpress.XtraEditors.TextEdit();
            this.maxWindowEdit = new DevExpress.XtraEditors.TextEdit();
            this.renderPanelControl = new DevExpress.XtraEditors.PanelControl();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.lockButton = new DevExpress.XtraEditors.CheckButton();
            this.viewMetadataLabel = new DevExpress.XtraEditors.LabelControl();
            ((System.ComponentModel.ISupportInitialize)(this.imageOutputsComboBox.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.colormapEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.windowTrackBar)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.windowTrackBar.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.minWindowEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxWindowEdit.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.renderPanelControl)).BeginInit();
            this.SuspendLayout();
            // 
            // visualizeButton
            // 
            this.visualizeButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.visualizeButton.Appearance.Font = new System.Drawing.Font("Arial", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.visualizeButton.Appearance.Options.UseFont = true;
            this.visualizeButton.Enabled = false;
            this.visualizeButton.Location = new System.Drawing.Point(3, 498);
            this.visualizeButton.Name = "visualizeButton";
            this.visualizeButton.Size = new System.Drawing.Size(473, 18);
            this.visualizeButton.TabIndex = 32;
            this.visualizeButton.Text = "VISUALIZE";
            this.visualizeButton.Click += new System.EventHandler(this.visualizeButtonClick);
            // 
            // imageInfoLabel
            // 
            this.imageInfoLabel.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.imageInfoLabel.AllowHtmlTextInToolTip = DevExpress.Utils.DefaultBoolean.True;
            this.imageInfoLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.imageInfoLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.imageInfoLabel.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("imageInfoLabel.ImageOptions.Image")));
            this.imageInfoLabel.Location = new System.Drawing.Point(453, 3);
            this.imageInfoLabel.Name = "imageInfoLabel";
            this.imageInfoLabel.Size = new System.Drawing.Size(20, 20);
            this.imageInfoLabel.TabIndex = 31;
            this.imageInfoLabel.ToolTipController = this.TipController;
            this.imageInfoLabel.ToolTipIconType = DevExpress.Utils.ToolTipIconType.Information;
            // 
            // TipController
            // 
            this.TipController.AllowHtmlText = true;
            this.TipController.AutoPopDelay = 60000;
            this.TipController.InitialDelay = 50;
            this.TipController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            // 
            // imageOutputsComboBox
            // 
            this.imageOutputsComboBox.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.imageOutputsComboBox.Enabled = false;
            this.imageOutputsComboBox.Location = new System.Drawing.Point(3, 3);
            this.imageOutputsComboBox.Name = "imageOutputsComboBox";
            this.imageOutputsComboBox.Properties.AllowFocused = false;
            this.imageOutputsComboBox.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.imageOutputsComboBox.Properties.HighlightedItemStyle = DevExpress.XtraEditors.HighlightStyle.Skinned;
            this.imageOutputsComboBox.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.imageOutputsComboBox.Size = new System.Drawing.Size(444, 20);
            this.imageOutputsComboBox.TabIndex = 24;
            // 
            // outputTLabel
            // 
            this.outputTLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.outputTLabel.Appearance.Options.UseFont = true;
            this.outputTLabel.Location = new System.Drawing.Point(139, 29);
            this.outputTLabel.Name = "outputTLabel";
            this.outputTLabel.Size = new System.Drawing.Size(18, 13);
            this.outputTLabel.TabIndex = 30;
            this.outputTLabel.Text = "T: ";
            // 
            // outputZLabel
            // 
            this.outputZLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.outputZLabel.Appearance.Options.UseFont = true;
            this.outputZLabel.Location = new System.Drawing.Point(94, 29);
            this.outputZLabel.Name = "outputZLabel";
            this.outputZLabel.Size = new System.Drawing.Size(18, 13);
            this.outputZLabel.TabIndex = 29;
            this.outputZLabel.Text = "Z: ";
            // 
            // outputYLabel
            // 
            this.outputYLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.outputYLabel.Appearance.Options.UseFont = true;
            this.outputYLabel.Location = new System.Drawing.Point(50, 29);
            this.outputYLabel.Name = "outputYLabel";
            this.outputYLabel.Size = new System.Drawing.Size(17, 13);
            this.outputYLabel.TabIndex = 28;
            this.outputYLabel.Text = "Y: ";
            // 
            // outputXLabel
            // 
            this.outputXLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.outputXLabel.Appearance.Options.UseFont = true;
            this.outputXLabel.Location = new System.Drawing.Point(5, 29);
            this.outputXLabel.Name = "outputXLabel";
            this.outputXLabel.Size = new System.Drawing.Size(18, 13);
            this.outputXLabel.TabIndex = 27;
            this.outputXLabel.Text = "X: ";
            // 
            // outputsTimeLabel
            // 
            this.outputsTimeLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.outputsTimeLabel.Appearance.Options.UseFont = true;
            this.outputsTimeLabel.Location = new System.Drawing.Point(5, 48);
            this.outputsTimeLabel.Name = "outputsTimeLabel";
            this.outputsTimeLabel.Size = new System.Drawing.Size(65, 15);
            this.outputsTimeLabel.TabIndex = 25;
            this.outputsTimeLabel.Text = "00:00:00.00";
            // 
            // outputVLabel
            // 
            this.outputVLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            this.outputVLabel.Appearance.Options.UseFont = true;
            this.outputVLabel.Location = new System.Drawing.Point(183, 29);
            this.outputVLabel.Name = "outputVLabel";
            this.outputVLabel.Size = new System.Drawing.Size(19, 13);
            this.outputVLabel.TabIndex = 26;
            this.outputVLabel.Text = "V: ";
            // 
            // outputVScrollBar
            // 
            this.outputVScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.outputVScrollBar.Enabled = false;
            this.outputVScrollBar.LargeChange = 1;
            this.outputVScrollBar.Location = new System.Drawing.Point(479, 72);
            this.outputVScrollBar.Margin = new System.Windows.Forms.Padding(0);
            this.outputVScrollBar.Name = "outputVScrollBar";
            this.outputVScrollBar.Size = new System.Drawing.Size(18, 337);
            this.outputVScrollBar.TabIndex = 21;
            // 
            // outputHScrollBar
            // 
            this.outputHScrollBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.outputHScrollBar.Enabled = false;
            this.outputHScrollBar.LargeChange = 1;
            this.outputHScrollBar.Location = new System.Drawing.Point(3, 412);
            this.outputHScrollBar.Margin = new System.Windows.Forms.Padding(0);
            this.outputHScrollBar.Name = "outputHScrollBar";
            this.outputHScrollBar.Size = new System.Drawing.Size(473, 18);
            this.outputHScrollBar.TabIndex = 23;
            // 
            // colormapEdit
            // 
            this.colormapEdit.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.colormapEdit.Cursor = System.Windows.Forms.Cursors.Default;
            this.colormapEdit.Location = new System.Drawing.Point(3, 433);
            this.colormapEdit.Name = "colormapEdit";
            this.colormapEdit.Properties.AllowFocused = false;
            this.colormapEdit.Properties.AllowHtmlDraw = DevExpress.Utils.DefaultBoolean.False;
            this.colormapEdit.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.colormapEdit.Properties.PictureInterpolationMode = System.Drawing.Drawing2D.InterpolationMode.Low;
            this.colormapEdit.Properties.ReadOnly = true;
            this.colormapEdit.Properties.ShowMenu = false;
            this.colormapEdit.Size = new System.Drawing.Size(473, 18);
            this.colormapEdit.TabIndex = 33;
            this.colormapEdit.SizeChanged += new System.EventHandler(this.colormapEdit_SizeChanged);
            // 
            // colorMapButton
            // 
            this.colorMapButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.colorMapButton.Appearance.Font = new System.Drawing.Font("Segoe UI", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.colorMapButton.Appearance.Options.UseFont = true;
            this.colorMapButton.Enabled = false;
            this.colorMapButton.Location = new System.Drawing.Point(474, 433);
            this.colorMapButton.Name = "colorMapButton";
            this.colorMapButton.Size = new System.Drawing.Size(23, 18);
            this.colorMapButton.TabIndex = 34;
            this.colorMapButton.Text = "M";
            this.colorMapButton.ToolTip = "Change Colormap";
            this.colorMapButton.Click += new System.EventHandler(this.colorMapButton_Click);
            // 
            // windowTrackBar
            // 
            this.windowTrackBar.AllowRangeDragging = true;
            this.windowTrackBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.windowTrackBar.EditValue = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 10000);
            this.windowTrackBar.Location = new System.Drawing.Point(-4, 453);
            this.windowTrackBar.Name = "windowTrackBar";
            this.windowTrackBar.Properties.BorderStyle = DevExpress.XtraEditors.Controls.BorderStyles.NoBorder;
            this.windowTrackBar.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.windowTrackBar.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.windowTrackBar.Properties.Maximum = 10000;
            this.windowTrackBar.Properties.TickStyle = System.Windows.Forms.TickStyle.None;
            this.windowTrackBar.Size = new System.Drawing.Size(488, 45);
            this.windowTrackBar.TabIndex = 35;
            this.windowTrackBar.Value = new DevExpress.XtraEditors.Repository.TrackBarRange(0, 10000);
            this.windowTrackBar.EditValueChanged += new System.EventHandler(this.windowTrackBar_ValueChanged);
            // 
            // minWindowEdit
            // 
            this.minWindowEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.minWindowEdit.EditValue = 0D;
            this.minWindowEdit.Text = "";
            this.minWindowEdit.Enabled = false;
            this.minWindowEdit.Location = new System.Drawing.Point(3, 474);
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
            this.minWindowEdit.Size = new System.Drawing.Size(91, 18);
            this.minWindowEdit.TabIndex = 36;
            this.minWindowEdit.EditValueChanged += new System.EventHandler(this.minWindowEdit_EditValueChanged);
            // 
            // maxWindowEdit
            // 
            this.maxWindowEdit.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.maxWindowEdit.EditValue = 1E+16D;
            this.maxWindowEdit.Text = "";
            this.maxWindowEdit.Enabled = false;
            this.maxWindowEdit.Location = new System.Drawing.Point(385, 474);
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
            this.maxWindowEdit.Size = new System.Drawing.Size(91, 18);
            this.maxWindowEdit.TabIndex = 37;
            this.maxWindowEdit.EditValueChanged += new System.EventHandler(this.maxWindowEdit_EditValueChanged);
            // 
            // renderPanelControl
            // 
            this.renderPanelControl.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
            | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.renderPanelControl.Location = new System.Drawing.Point(3, 72);
            this.renderPanelControl.Name = "renderPanelControl";
            this.renderPanelControl.Size = new System.Drawing.Size(473, 337);
            this.renderPanelControl.TabIndex = 39;
            // 
            // labelControl1
            // 
            this.labelControl1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.labelControl1.Appearance.Font = new System.Drawing.Font("Arial", 18F);
            this.labelControl1.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.labelControl1.Appearance.Options.UseFont = true;
            this.labelControl1.Appearance.Options.UseForeColor = true;
            this.labelControl1.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl1.Location = new System.Drawing.Point(363, 469);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(16, 19);
            this.labelControl1.TabIndex = 40;
            this.labelControl1.Text = "»";
            // 
            // labelControl2
            // 
            this.labelControl2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.labelControl2.Appearance.Font = new System.Drawing.Font("Arial", 18F);
            this.labelControl2.Appearance.ForeColor = System.Drawing.Color.Gray;
            this.labelControl2.Appearance.Options.UseFont = true;
            this.labelControl2.Appearance.Options.UseForeColor = true;
            this.labelControl2.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.labelControl2.Location = new System.Drawing.Point(101, 469);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(16, 19);
            this.labelControl2.TabIndex = 41;
            this.labelControl2.Text = "«";
            // 
            // lockButton
            // 
            this.lockButton.AllowFocus = false;
            this.lockButton.Enabled = false;
            this.lockButton.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.lockButton.Appearance.Font = new System.Drawing.Font("Arial", 8.25F);
            this.lockButton.Appearance.Options.UseFont = true;
            this.lockButton.Location = new System.Drawing.Point(123, 474);
            this.lockButton.Name = "lockButton";
            this.lockButton.Size = new System.Drawing.Size(233, 18);
            this.lockButton.TabIndex = 38;
            this.lockButton.Text = "LOCK";
            this.lockButton.CheckedChanged += new System.EventHandler(this.lockButton_CheckedChanged);
            // 
            // viewMetadataLabel
            // 
            this.viewMetadataLabel.AllowGlyphSkinning = DevExpress.Utils.DefaultBoolean.True;
            this.viewMetadataLabel.AllowHtmlTextInToolTip = DevExpress.Utils.DefaultBoolean.True;
            this.viewMetadataLabel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.viewMetadataLabel.AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None;
            this.viewMetadataLabel.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("labelControl3.ImageOptions.Image")));
            this.viewMetadataLabel.Location = new System.Drawing.Point(474, 3);
            this.viewMetadataLabel.Name = "viewMetadataLabel";
            this.viewMetadataLabel.Size = new System.Drawing.Size(20, 20);
            this.viewMetadataLabel.TabIndex = 42;
            this.viewMetadataLabel.ToolTip = "View Image Metadata";
            this.viewMetadataLabel.ToolTipController = this.TipController;
            this.viewMetadataLabel.ToolTipIconType = DevExpress.Utils.ToolTipIconType.Information;
            this.viewMetadataLabel.Click += new System.EventHandler(this.ViewMetadataLabel_Click);
            // 
            // ImageOutputsControl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.viewMetadataLabel);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.renderPanelControl);
            this.Controls.Add(this.lockButton);
            this.Controls.Add(this.maxWindowEdit);
            this.Controls.Add(this.minWindowEdit);
            this.Controls.Add(this.windowTrackBar);
            this.Controls.Add(this.colorMapButton);
            this.Controls.Add(this.colormapEdit);
            this.Controls.Add(this.visualizeButton);
            this.Controls.Add(this.imageInfoLabel);
            this.Controls.Add(this.imageOutputsComboBox);
            this.Controls.Add(this.outputTLabel);
            this.Controls.Add(this.outputZLabel);
            this.Controls.Add(this.outputYLabel);
            this.Controls.Add(this.outputXLabel);
            this.Controls.Add(this.outputsTimeLabel);
            this.Controls.Add(this.outputVLabel);
            this.Controls.Add(this.outputVScrollBar);
            this.Controls.Add(this.outputHScrollBar);
            this.Name = "ImageOutputsControl";
            this.Size = new System.Drawing.Size(497, 519);
            ((System.ComponentModel.ISupportInitialize)(this.imageOutputsComboBox.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.colormapEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.windowTrackBar.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.windowTrackBar)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.minWindowEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.maxWindowEdit.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.renderPanelControl)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
    #endregion

}
