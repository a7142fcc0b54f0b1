/*
 * Shows the RT structure outputs of one selected node in a VTK 3D view and lets the user turn a
 * chosen structure into a new processing node. SetNode fills the combo box from the node's
 * outputs, and each selection runs Setup, which clears the renderer, updates the name and volume
 * labels, and calls SetGeometryVisibility. SetGeometryVisibility builds mesh and contour actors on
 * demand through AddMesh and AddContours, then shows or hides them by the three check buttons. The
 * actor fields act as a cache that ClearCache empties, so geometry is rebuilt for each new
 * selection. The Add to Process button builds a structure processor node and hands it out through
 * AddToProcessRequested.
 */
using DevExpress.XtraBars.Docking;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using Mice.LinearAlgebra;
using Mice.Nodes;
using Mice.Types;
using Mice.Utility.VTK;
using System;
using System.ComponentModel;
using System.Globalization;
using System.Windows.Forms;
using Kitware.VTK;

namespace Mice.Controls
{
    internal class StructureOutputsControl : XtraUserControl
    {
        /// <summary>
        /// The node argument carries the processor node built in addToProcessButton_Click, not a
        /// renderer.
        /// </summary>
        public delegate void StructureRenderEvent(object sender, Node renderer);

        public event StructureRenderEvent AddToProcessRequested;

        private RenderWindowControl windowControl;
        private vtkRenderer renderer;
        private vtkRenderWindowInteractor interactor;
        private bool enabled;
        private ComboBoxItemCollection Collection;
        private vtkActor meshActor;
        private vtkActor contourActor;
        private vtkActor contourPointsActor;
        private Action setupAction;
        private vtkInteractorStyleSwitch Style3D;
        private RTStructItem rTStructItem;
        private readonly int[] PickedCords;

        private IContainer components;
        private ComboBoxEdit structureOutputsComboBox;
        private LabelControl volumeLabel;
        private DevExpress.Utils.ToolTipController TipController;
        private PanelControl renderPanelControl;
        private SimpleButton addToProcessButton;
        private LabelControl nameLabel;
        private CheckButton meshButton;
        private CheckButton pointsButton;
        private CheckButton LinesButton;
        private LabelControl busyLabel;

        public DockPanel Panel { get; set; }

        /// <summary>
        /// Setting the same value does nothing; a change toggles only the combo box and the Add to
        /// Process button, and turning it off also resets both labels and removes every actor from
        /// the view.
        /// </summary>
        public bool Enabled
        {
            get
            {
                return enabled;
            }

            set
            {
                if(enabled != value)
                {
                    structureOutputsComboBox.Enabled = value;
                    addToProcessButton.Enabled = value;
                    enabled = value;
                    if(!enabled)
                    {
                        volumeLabel.Text = "0 cm³ [NONE]";
                        nameLabel.Text = "----";
                        ClearCache();
                    }
                }
            }
        }

        public StructureOutputsControl()
        {
            InitializeComponent();
            Collection = structureOutputsComboBox.Properties.Items;
            structureOutputsComboBox.SelectedIndexChanged += SelectedIndexChanged;
            setupAction = Setup;
            PickedCords = new int[3];
            // Builds the VTK view: a RenderWindowControl filling the render panel, a dark grey
            // background and a trackball camera style whose clipping range follows the camera.
            // CreateControl runs before the render window's renderer and interactor are read;
            // GlobalWarningDisplayOff silences VTK warnings for the whole process.
            if(!DesignMode)
            {
                windowControl = new RenderWindowControl();
                windowControl.Dock = DockStyle.Fill;
                renderPanelControl.Controls.Add(windowControl);
                windowControl.CreateControl();
                vtkObject.GlobalWarningDisplayOff();
                Style3D = vtkInteractorStyleSwitch.New();
                Style3D.SetCurrentStyleToTrackballCamera();
                Style3D.AutoAdjustCameraClippingRangeOn();
                renderer = windowControl.RenderWindow.GetRenderers().GetFirstRenderer();
                interactor = windowControl.RenderWindow.GetInteractor();
                renderer.SetBackground(0.145, 0.145, 0.149);
                interactor.SetInteractorStyle(Style3D);
            }
        }

        /// <summary>
        /// Draws three axes 100 units long (x red, y green, z yellow, width 3) and a grey grid in
        /// the y = 0 plane with 2*size+1 lines each way. For size 10 and scale 10, extent is 100
        /// and lines sit at -100, -90, ..., 100. ClearCache removes these actors too, so Setup
        /// erases the grid.
        /// </summary>
        public void AddGrid(int size, int scale)
        {
            AddLineToRenderer(Vector3.Zero, new Vector3(100, 0, 0), 1, 0, 0, 3);
            AddLineToRenderer(Vector3.Zero, new Vector3(0, 100, 0), 0, 1, 0, 3);
            AddLineToRenderer(Vector3.Zero, new Vector3(0, 0, 100), 1, 1, 0, 3);

            var extent = scale * size;

            for (var i = -size; i <= size; i++)
            {
                AddLineToRenderer(new Vector3(i * scale, 0, -extent), new Vector3(i * scale, 0, extent), 0.5, 0.5, 0.5);
                AddLineToRenderer(new Vector3(-extent, 0, i * scale), new Vector3(extent, 0, i * scale), 0.5, 0.5, 0.5);
            }
        }

        public void AddLineToRenderer(Vector3 center, Vector3 endPoint, double r, double g, double b)
        {
            AddLineToRenderer(center, endPoint, r, g, b, 1);
        }

        /// <summary>
        /// Each call adds a new actor drawn at opacity 0.3; nothing keeps a reference, so only
        /// RemoveAllViewProps in ClearCache takes it out again.
        /// </summary>
        public void AddLineToRenderer(Vector3 center, Vector3 endPoint, double r, double g, double b, float width)
        {
            var line = vtkLineSource.New();
            line.SetPoint1(center[0], center[1], center[2]);
            line.SetPoint2(endPoint[0], endPoint[1], endPoint[2]);
            line.Update();

            var mapper = vtkPolyDataMapper.New();
            mapper.SetInputConnection(line.GetOutputPort());

            var actor = vtkActor.New();
            actor.SetMapper(mapper);
            actor.GetProperty().SetLineWidth(width);
            actor.GetProperty().SetDiffuseColor(r, g, b);
            actor.GetProperty().SetOpacity(0.3);

            renderer.AddActor(actor);
        }

        /// <summary>
        /// Matches the VTK event handler signature and only re-renders the window.
        /// </summary>
        private void RenderEvent(vtkObject sender, vtkObjectEventArgs e)
        {
            Render();
        }

        public void Render()
        {
            windowControl.RenderWindow.Render();
        }

        /// <summary>
        /// ClearCache runs first so the actor fields are null and SetGeometryVisibility rebuilds
        /// geometry for the new structure. Volume is divided by 1000 and printed with two decimals
        /// in the current culture, e.g. 12345 gives "12.35 cm³ [type]". Enabled = true never
        /// clears, so it cannot remove the actors added after it. ResetCamera then fits the view to
        /// the visible actors.
        /// </summary>
        private void Setup()
        {
            ClearCache();

            if (structureOutputsComboBox.SelectedItem != null)
            {
                rTStructItem = (RTStructItem)structureOutputsComboBox.SelectedItem;
                volumeLabel.Text = (rTStructItem.Struct.Volume / 1000d).ToString("0.00") + " cm³ [" + rTStructItem.Struct.InterpretedType + "]";
                nameLabel.Text = rTStructItem.Struct.ROIName;
                var center = rTStructItem.Struct.Bounds.Center;
                renderer.SetAmbient(0.2, 0.2, 0.2);

                Enabled = true;

                SetGeometryVisibility();

                renderer.GetActiveCamera().SetFocalPoint(center[0], center[1], center[2]);
                renderer.ResetCamera();
            }
        }

        private void SelectedIndexChanged(object sender, EventArgs e)
        {
            Setup();
        }

        /// <summary>
        /// Formats with the general format and nd significant digits, independent of the user's
        /// culture; for example 3.14159 with nd 3 gives "3.14".
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Contours are computed lazily on the RTStruct and cached there. When they are missing and
        /// VTKProcessor is busy, nothing is computed and false is returned so the caller shows the
        /// busy label; false also comes back when no item is selected or the calculation leaves
        /// Contours null.
        /// </summary>
        private bool AddContours()
        {
            if (rTStructItem != null)
            {
                if (rTStructItem.Struct.Contours == null)
                {
                    if (!VTKProcessor.Busy)
                    {
                        rTStructItem.Struct.CalculateContours();
                    }
                    else
                    {
                        return false;
                    }
                }

                if (rTStructItem.Struct.Contours != null)
                {
                    // One mapper feeds two actors: contourActor draws the polydata as green lines,
                    // contourPointsActor draws the same data as purple points of size 3, so each
                    // check button can toggle its own actor.
                    var mapper = vtkPolyDataMapper.New();
                    mapper.SetInputData(rTStructItem.Struct.Contours);
                    mapper.Update();

                    contourActor = vtkActor.New();
                    contourActor.SetMapper(mapper);
                    contourActor.GetProperty().SetLineWidth(1);
                    contourActor.GetProperty().SetDiffuseColor(0.5, 1, 0.5);
                    contourActor.GetProperty().SetOpacity(0.8);

                    contourPointsActor = vtkActor.New();
                    contourPointsActor.SetMapper(mapper);
                    contourPointsActor.GetProperty().SetDiffuseColor(0.8, 0.2, 1);
                    contourPointsActor.GetProperty().SetOpacity(0.8);
                    contourPointsActor.GetProperty().SetPointSize(3);
                    contourPointsActor.GetProperty().SetRepresentationToPoints();

                    renderer.AddActor(contourActor);
                    renderer.AddActor(contourPointsActor);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Follows the same lazy rule as AddContours: the mesh is calculated only when absent and
        /// VTKProcessor is not busy, otherwise false is returned.
        /// </summary>
        private bool AddMesh()
        {
            if (rTStructItem != null)
            {
                if (rTStructItem.Struct.Mesh == null)
                {
                    if (!VTKProcessor.Busy)
                    {
                        rTStructItem.Struct.CalculateMesh();
                    }
                    else
                    {
                        return false;
                    }
                }

                if (rTStructItem.Struct.Mesh != null)
                {
                    var mapper = vtkPolyDataMapper.New();
                    mapper.SetInputData(rTStructItem.Struct.Mesh);
                    // Turning scalar visibility off makes the actor's own colour win over any
                    // scalars stored in the mesh.
                    mapper.ScalarVisibilityOff();

                    // Back faces get a darker grey than the light grey front, so the inside of an
                    // open surface is visible.
                    var backFaceProperty = vtkProperty.New();
                    backFaceProperty.SetColor(0.3, 0.3, 0.3);

                    meshActor = vtkActor.New();
                    meshActor.SetMapper(mapper);
                    meshActor.GetProperty().SetColor(0.8, 0.8, 0.8);
                    meshActor.SetBackfaceProperty(backFaceProperty);
                    meshActor.GetProperty().SetInterpolationToPhong();
                    renderer.AddActor(meshActor);

                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Does nothing before the renderer exists. The render window is made current before props
        /// are removed, and the three actor fields are nulled so the next SetGeometryVisibility
        /// rebuilds them.
        /// </summary>
        private void ClearCache()
        {
            if (renderer != null)
            {
                renderer.GetRenderWindow().MakeCurrent();
                renderer.RemoveAllViewProps();
                meshActor = null;
                contourActor = null;
                contourPointsActor = null;
                Render();
            }
        }

        /// <summary>
        /// Panel must be assigned before this is called, because both branches set its ImageIndex.
        /// </summary>
        public void SetNode(Node node)
        {
            var e = false;
            Collection.BeginUpdate();
            Collection.Clear();

            if (node != null && node.Outputs.Values.Count > 0)
            {
                foreach (NodeIO io in node.Outputs.Values)
                {
                    // Every non-null RTStruct output adds one item, and every RTStructCollection
                    // output adds one item per contained struct, all sharing that output's NodeIO.
                    // Inside this branch e always becomes true.
                    if (!io.IsNullValue())
                    {
                        if (io.ValueType == typeof(RTStruct))
                        {
                            Collection.Add(new RTStructItem(io, io.GetValue<RTStruct>()));
                            e = !io.IsNullValue();
                        }

                        if (io.ValueType == typeof(RTStructCollection))
                        {
                            foreach (RTStruct item in io.GetValue<RTStructCollection>().RTStructs)
                            {
                                Collection.Add(new RTStructItem(io, item));
                            }

                            e = !io.IsNullValue();
                        }
                    }
                }
            }
            
            // An empty list clears the selection, the panel image and Enabled; otherwise the first
            // item is selected and Enabled follows e.
            if(Collection.Count > 0)
            {
                structureOutputsComboBox.SelectedIndex = 0;
                Panel.ImageIndex = 3;
                Enabled = e;
            }
            else
            {
                structureOutputsComboBox.SelectedIndex = -1;
                Panel.ImageIndex = -1;
                Enabled = false;
            }

            Collection.EndUpdate();
        }

        /// <summary>
        /// Pairs a structure with the output that produced it, so the button can reach the source
        /// node; the combo box shows ToString, the ROI name.
        /// </summary>
        private class RTStructItem
        {
            public NodeIO IO { get; set; }
            public RTStruct Struct { get; set; }

            public override string ToString()
            {
                return Struct.ROIName;
            }

            public RTStructItem(NodeIO io, RTStruct rTStruct)
            {
                IO = io;
                Struct = rTStruct;
            }
        }

        /// <summary>
        /// Does nothing without a subscriber or a selection, and any exception inside ends the
        /// handler without raising the event.
        /// </summary>
        private void addToProcessButton_Click(object sender, EventArgs e)
        {
            if(AddToProcessRequested != null && structureOutputsComboBox.SelectedItem != null)
            {
                try
                { 
                    var item = (RTStructItem)structureOutputsComboBox.SelectedItem;
                    var io = item.IO;

                    Node structProcessor = null;

                    // Only RTStructCollection outputs get a NodeStructProcessor; its Structures
                    // input links to the output and StructName picks the struct by ROI name.
                    if (io.ValueType == typeof(RTStructCollection))
                    {
                        structProcessor = new NodeStructProcessor();
                        structProcessor.Inputs["Structures"].ConnectTo(io);
                        ((NodeStructProcessor)structProcessor).StructName = item.Struct.ROIName;
                    }

                    // When the source node also has an Image output, it is wired into the
                    // processor's Image input.
                    if(io.Parent.Outputs.ContainsKey("Image"))
                    {
                        io.Parent.Outputs["Image"].ConnectTo(structProcessor.Inputs["Image"]);
                    }
                    
                    // Shifts the new node by minus the source's right edge and top, then 100
                    // further left; with Right 400 and Y 50 the total shift is (-500, -50).
                    structProcessor.Offset(-io.Parent.BoundingBox.Right, -io.Parent.BoundingBox.Y);
                    structProcessor.Offset(-100, 0);
                    AddToProcessRequested.Invoke(this, structProcessor);
                }
                catch { }
            }
        }

        private void refreshButton_Click(object sender, EventArgs e)
        {
            Setup();
        }

        /// <summary>
        /// The busy label appears when a wanted geometry could not be built. Contours are needed
        /// when either Lines or Points is checked. Since the failed actor stays null, the next
        /// toggle or Setup retries the build.
        /// </summary>
        private void SetGeometryVisibility()
        {
            busyLabel.Visible = false;
            if ((meshActor == null) && (meshButton.Checked) && !AddMesh()) { busyLabel.Visible = true; }
            if ((contourActor == null) && (LinesButton.Checked || pointsButton.Checked) && !AddContours()) { busyLabel.Visible = true; }
            if (meshActor != null) { meshActor.SetVisibility(meshButton.Checked  ? 1 : 0); }
            if (contourActor != null) { contourActor.SetVisibility(LinesButton.Checked ? 1 : 0); }
            if (contourPointsActor != null) { contourPointsActor.SetVisibility(pointsButton.Checked ? 1 : 0); }
            Render();
        }

        private void ButtonCheckedChanged(object sender, EventArgs e)
        {
            SetGeometryVisibility();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls; the combo box and Add to Process button start disabled, only
        /// Lines starts checked, and the hidden busy label fills the render panel.
        /// </summary>
        private void InitializeComponent()
        {
            components = new Container();
            TipController = new DevExpress.Utils.ToolTipController(components);
            structureOutputsComboBox = new ComboBoxEdit();
            volumeLabel = new LabelControl();
            renderPanelControl = new PanelControl();
            busyLabel = new LabelControl();
            addToProcessButton = new SimpleButton();
            nameLabel = new LabelControl();
            meshButton = new CheckButton();
            pointsButton = new CheckButton();
            LinesButton = new CheckButton();
            ((ISupportInitialize)structureOutputsComboBox.Properties).BeginInit();
            ((ISupportInitialize)renderPanelControl).BeginInit();
            renderPanelControl.SuspendLayout();
            SuspendLayout();
            // 
            // TipController
            // 
            TipController.AllowHtmlText = true;
            TipController.AutoPopDelay = 60000;
            TipController.InitialDelay = 50;
            TipController.ToolTipType = DevExpress.Utils.ToolTipType.SuperTip;
            // 
            // structureOutputsComboBox
            // 
            structureOutputsComboBox.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            structureOutputsComboBox.Enabled = false;
            structureOutputsComboBox.Location = new System.Drawing.Point(3, 3);
            structureOutputsComboBox.Name = "structureOutputsComboBox";
            structureOutputsComboBox.Properties.AllowFocused = false;
            structureOutputsComboBox.Properties.Buttons.AddRange(new EditorButton[] { new EditorButton(ButtonPredefines.Combo) });
            structureOutputsComboBox.Properties.HighlightedItemStyle = HighlightStyle.Skinned;
            structureOutputsComboBox.Properties.TextEditStyle = TextEditStyles.HideTextEditor;
            structureOutputsComboBox.Size = new System.Drawing.Size(491, 20);
            structureOutputsComboBox.TabIndex = 24;
            // 
            // volumeLabel
            // 
            volumeLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            volumeLabel.Appearance.Font = new System.Drawing.Font("Segoe UI", 8F);
            volumeLabel.Appearance.Options.UseFont = true;
            volumeLabel.Location = new System.Drawing.Point(22, 510);
            volumeLabel.Name = "volumeLabel";
            volumeLabel.Size = new System.Drawing.Size(71, 13);
            volumeLabel.TabIndex = 26;
            volumeLabel.Text = "0 mm³ [NONE]";
            // 
            // renderPanelControl
            // 
            renderPanelControl.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            renderPanelControl.Controls.Add(busyLabel);
            renderPanelControl.Location = new System.Drawing.Point(3, 54);
            renderPanelControl.Name = "renderPanelControl";
            renderPanelControl.Size = new System.Drawing.Size(491, 426);
            renderPanelControl.TabIndex = 39;
            // 
            // busyLabel
            // 
            busyLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 15.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            busyLabel.Appearance.Options.UseFont = true;
            busyLabel.Appearance.Options.UseTextOptions = true;
            busyLabel.Appearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            busyLabel.Appearance.TextOptions.VAlignment = DevExpress.Utils.VertAlignment.Center;
            busyLabel.AutoSizeMode = LabelAutoSizeMode.None;
            busyLabel.Dock = DockStyle.Fill;
            busyLabel.Location = new System.Drawing.Point(2, 2);
            busyLabel.Name = "busyLabel";
            busyLabel.Size = new System.Drawing.Size(487, 422);
            busyLabel.TabIndex = 0;
            busyLabel.Text = "PLEASE WAIT";
            busyLabel.Visible = false;
            // 
            // addToProcessButton
            // 
            addToProcessButton.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 8F, System.Drawing.FontStyle.Bold);
            addToProcessButton.Appearance.Options.UseFont = true;
            addToProcessButton.Enabled = false;
            addToProcessButton.Location = new System.Drawing.Point(3, 29);
            addToProcessButton.Name = "addToProcessButton";
            addToProcessButton.Size = new System.Drawing.Size(105, 18);
            addToProcessButton.TabIndex = 41;
            addToProcessButton.Text = "Add to Process";
            addToProcessButton.Click += addToProcessButton_Click;
            // 
            // nameLabel
            // 
            nameLabel.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
            nameLabel.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 9.75F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            nameLabel.Appearance.Options.UseFont = true;
            nameLabel.Location = new System.Drawing.Point(12, 486);
            nameLabel.Name = "nameLabel";
            nameLabel.Size = new System.Drawing.Size(20, 17);
            nameLabel.TabIndex = 40;
            nameLabel.Text = "----";
            // 
            // meshButton
            // 
            meshButton.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            meshButton.Appearance.Options.UseFont = true;
            meshButton.Location = new System.Drawing.Point(242, 29);
            meshButton.Name = "meshButton";
            meshButton.Size = new System.Drawing.Size(58, 18);
            meshButton.TabIndex = 42;
            meshButton.Text = "Mesh";
            meshButton.CheckedChanged += ButtonCheckedChanged;
            // 
            // pointsButton
            // 
            pointsButton.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            pointsButton.Appearance.Options.UseFont = true;
            pointsButton.Location = new System.Drawing.Point(178, 29);
            pointsButton.Name = "pointsButton";
            pointsButton.Size = new System.Drawing.Size(58, 18);
            pointsButton.TabIndex = 43;
            pointsButton.Text = "Points";
            pointsButton.CheckedChanged += ButtonCheckedChanged;
            // 
            // LinesButton
            // 
            LinesButton.Appearance.Font = new System.Drawing.Font("Segoe UI Semibold", 8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            LinesButton.Appearance.Options.UseFont = true;
            LinesButton.Checked = true;
            LinesButton.Location = new System.Drawing.Point(114, 29);
            LinesButton.Name = "LinesButton";
            LinesButton.Size = new System.Drawing.Size(58, 18);
            LinesButton.TabIndex = 44;
            LinesButton.Text = "Lines";
            LinesButton.CheckedChanged += ButtonCheckedChanged;
            // 
            // StructureOutputsControl
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            AutoScaleMode = AutoScaleMode.Font;
            Controls.Add(LinesButton);
            Controls.Add(pointsButton);
            Controls.Add(meshButton);
            Controls.Add(addToProcessButton);
            Controls.Add(nameLabel);
            Controls.Add(renderPanelControl);
            Controls.Add(structureOutputsComboBox);
            Controls.Add(volumeLabel);
            Name = "StructureOutputsControl";
            Size = new System.Drawing.Size(497, 538);
            ((ISupportInitialize)structureOutputsComboBox.Properties).EndInit();
            ((ISupportInitialize)renderPanelControl).EndInit();
            renderPanelControl.ResumeLayout(false);
            ResumeLayout(false);
            PerformLayout();
        }
    }
}
