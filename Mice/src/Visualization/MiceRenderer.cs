/*
 * Drives one VTK OpenGL renderer that shows up to 25 layered image items, either as 2D slices
 * through a shared vtkImageStack (axial, sagittal, coronal) or as 3D volumes. Items go into a
 * fixed array of RenderItem slots, and each occupied slot's Slice is added to the stack. ResetView
 * rebuilds every prop from the first occupied slot's geometry: SetView derives the camera
 * position, the view-up and a voxel-scaled SliceVector, then SetSlicing precomputes one focal
 * point per slice for SetSlice to step between. Overlay text, the brush outline and the volumes
 * have to be re-added on each reset, because ResetView starts by removing all view props. Display
 * flags and layer moves refresh the scene by assigning ViewMode to itself.
 */
using Kitware.VTK;
using Mice.Controls.Visualization;
using static Mice.Controls.VisualizationWindow;
using Mice.LinearAlgebra;
using Mice.Types;
using static Mice.Types.Image4D;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text;

namespace Mice.Visualization
{
    /// <summary>
    /// This class handles the VTK renderer
    /// </summary>
    internal class MiceRenderer
    {
        /// <summary>
        /// AX, SAG and COR give parallel-projection slicing through the stack in ResetView. XYZ
        /// instead adds each occupied slot's volume with perspective projection.
        /// </summary>
        public enum ViewportViewMode
        {
            AX, SAG, COR, XYZ
        }

        /// <summary>
        /// SetBlendMode copies the chosen value unchanged into every slot's BlendingMode.
        /// </summary>
        public enum BlendMode
        {
            Composite, Additive, MaximumIntensity, MinimumIntensity
        }

        /// <summary>
        /// Holds 25 slots created once in the constructor; a slot counts as empty while its Item is
        /// null. The constructor, SetItems and SetLayerUp/SetLayerDown keep each slot's Layer equal
        /// to its array index, which FindEmptyLayer and the name list depend on.
        /// </summary>
        public RenderItem[] RenderItems;
        private readonly vtkTextActor valueTextActor;
        private readonly vtkTextActor patientTextActor;
        private readonly vtkTextActor topTextActor;
        private readonly vtkTextActor bottomTextActor;
        private readonly vtkTextActor leftTextActor;
        private readonly vtkTextActor rightTextActor;
        private readonly vtkTextActor noImageTextActor;
        private readonly vtkTextActor titleTextActor;
        private readonly vtkAnnotatedCubeActor annotatedCubeActor;
        /// <summary>
        /// Holds the renderer's active camera, fetched once in the constructor and moved by
        /// SetView, SetSlice and ResetView.
        /// </summary>
        public vtkCamera Camera;
        private readonly vtkOpenGLRenderer Renderer;
        /// <summary>
        /// Holds the Slice of every occupied slot. AddItems and SetItems add to it, while Clear,
        /// Remove and SetItems remove from it, so each slice must be removed before its slot is
        /// cleared.
        /// </summary>
        public vtkImageStack Stack;
        /// <summary>
        /// When true, the 2D views use the named geometrical points directly and SetSlicing pads
        /// the slice range by two slice thicknesses on each side. When false, the names are first
        /// mapped through ClosestAxialPoints.
        /// </summary>
        public bool Reslice { get; set; }
        public bool IsFullScreen { get; set; }
        public string Title;

        /// <summary>
        /// SliceVector is one slice step: the normalized view direction multiplied by the voxel
        /// sizes. BrushOffsetVector is a tenth of it and is subtracted from every brush position.
        /// </summary>
        public Vector3 SliceVector, BrushOffsetVector;
        /// <summary>
        /// Camera position last set by SetView; SetSlice subtracts it from the live camera position
        /// to carry any camera offset over to the new focal point.
        /// </summary>
        private Vector3 cameraPosition;

        public Vector3 ViewUp;

        private readonly vtkRenderStepsPass basicPasses;
        private readonly vtkDepthOfFieldPass dofPass;
        private readonly int maxNumberOfItems;
        private readonly vtkRegularPolygonSource brushSource;
        private readonly vtkPolyDataMapper brushMapper;
        private readonly vtkActor brushActor;
        private readonly vtkRenderWindow renderWindow;
        /// <summary>
        /// One focal point per slice index from 0 to MaxSlice, filled by SetSlicing; stays null
        /// until the first 2D reset.
        /// </summary>
        private Vector3[] slicePositions;
        private bool showPatientOrientation;
        private bool showPatientInformation;

        /// <summary>
        /// Assigning ViewMode to itself runs ResetView, so the orientation labels appear or vanish
        /// at once.
        /// </summary>
        public bool ShowPatientOrientation
        {
            get => showPatientOrientation;
            set
            {
                showPatientOrientation = value;
                ViewMode = viewMode;
            }
        }

        /// <summary>
        /// Refreshes the view like ShowPatientOrientation, so SetPatientLabels runs again with the
        /// new flag.
        /// </summary>
        public bool ShowPatientInformation
        {
            get => showPatientInformation;
            set
            {
                showPatientInformation = value;
                ViewMode = viewMode;
            }
        }

        private bool showItemNames = true;
        
        /// <summary>
        /// Refreshes the view so the layer name list is rebuilt or dropped.
        /// </summary>
        public bool ShowItemNames
        {
            get => showItemNames;
            set
            {
                showItemNames = value;
                ViewMode = viewMode;
            }
        }

        public bool ShowVoxelValue { get; set; }

        public bool ShowVoxelIndex { get; set; }

        public bool ShowVoxelPosition { get; set; }

        /// <summary>
        /// Index into slicePositions. SetSlicing sets it to the middle slice, and SetSlice accepts
        /// only values from 0 to MaxSlice.
        /// </summary>
        public int CurrentSlice;

        public int MaxSlice;

        /// <summary>
        /// Count of occupied slots, kept by AddItems, SetItems, Remove and Clear. AddItems relies
        /// on it to know an empty slot exists.
        /// </summary>
        public int NumberOfItems;

        public bool HasItems => NumberOfItems > 0;

        private double slabThickness;

        /// <summary>
        /// Applies the thickness only to occupied slots' slice mappers. SetSlicing sets it back to
        /// 0 on every 2D reset.
        /// </summary>
        public double SlabThickness
        {
            get => slabThickness;
            set
            {
                foreach (var ri in RenderItems)
                {
                    if (ri.Item != null)
                    {
                        ri.SliceMapper.SetSlabThickness(value);
                    }
                }
                slabThickness = value;
            }
        }

        /// <summary>
        /// Length of SliceVector, written by SetView and again by SetSlicing; it is also the
        /// padding unit used when Reslice is on.
        /// </summary>
        public double SliceThickness;
        private Color labelColor;
        private double labelColorR, labelColorG, labelColorB;

        /// <summary>
        /// Converts 0–255 channels to VTK's 0–1 range, e.g. R = 128 gives 128 / 255 ≈ 0.502. The
        /// cached components colour later anatomical labels. The title and placeholder text keep
        /// their own colours.
        /// </summary>
        public Color LabelColor
        {
            get => labelColor;
            set
            {
                labelColorR = value.R / 255.0;
                labelColorG = value.G / 255.0;
                labelColorB = value.B / 255.0;
                labelColor = value;
                valueTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
                patientTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
                topTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
                bottomTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
                leftTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
                rightTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
            }
        }

        private Color backColorOne, backColorTwo;
        private bool gradientBackground;

        /// <summary>
        /// Sets the renderer's main background colour. BackColorTwo sets the second colour, which
        /// only shows while GradientBackground is on.
        /// </summary>
        public Color BackColorOne
        {
            get => backColorOne;
            set
            {
                this.Renderer.SetBackground(value.R / 255.0, value.G / 255.0, value.B / 255.0);
                backColorOne = value;
            }
        }

        public Color BackColorTwo
        {
            get => backColorTwo;
            set
            {
                this.Renderer.SetBackground2(value.R / 255.0, value.G / 255.0, value.B / 255.0);
                backColorTwo = value;
            }
        }

        public bool GradientBackground
        {
            get => gradientBackground;
            set
            {
                if (value)
                {
                    this.Renderer.GradientBackgroundOn();
                }
                else
                {
                    this.Renderer.GradientBackgroundOff();
                }
                gradientBackground = value;
            }
        }

        private bool dof = false;

        /// <summary>
        /// Switches the render pass between dofPass, which wraps basicPasses, and basicPasses
        /// alone. Turning it on also sets the focal disk to half the camera distance, e.g. a camera
        /// 400 units from its focal point gives 200.
        /// </summary>
        public bool DOF
        {
            get => dof;
            set
            {
                if (value)
                {
                    this.Renderer.SetPass(dofPass);
                    FocalDisc = Camera.GetDistance() * 0.5;
                }
                else
                {
                    this.Renderer.SetPass(basicPasses);
                }
                dof = value;
            }
        }

        /// <summary>
        /// Reads and writes the renderer's own flag, so no field is kept; the constructor turns
        /// shadows on.
        /// </summary>
        public bool UseShadows
        {
            get => this.Renderer.GetUseShadows() > 0;
            set
            {
                if (value)
                {
                    this.Renderer.UseShadowsOn();
                }
                else
                {
                    this.Renderer.UseShadowsOff();
                } 
            }
        }

        private int aaFrames;

        /// <summary>
        /// Forwards the frame count to the render window and caches it for the getter; the
        /// constructor sets 0.
        /// </summary>
        public int AAFrames
        {
            get => aaFrames;
            set
            {
                this.Renderer.GetRenderWindow().SetAAFrames(value);
                aaFrames = value;
            }
        }

        private double focalDisc = 10.0;
        /// <summary>
        /// Starts at 10.0 but reaches the camera only when assigned, for example when DOF is turned
        /// on.
        /// </summary>
        public double FocalDisc
        {
            get => focalDisc;
            set
            {
                Camera.SetFocalDisk(value);
                focalDisc = value;
            }
        }

        public ImagePlane DataPlane { get; set; }
        private ViewportViewMode viewMode;
        /// <summary>
        /// The setter runs ResetView even when the value is unchanged, which is why other members
        /// assign ViewMode to itself to rebuild the scene.
        /// </summary>
        public ViewportViewMode ViewMode
        {
            get => viewMode; set
            {
                viewMode = value;
                ResetView(viewMode);
            }
        }

        /// <summary>
        /// Rebuilds the scene around the first occupied slot. With no occupied slot it falls
        /// through to Clear, which shows the placeholder text. Drawing is switched off while every
        /// prop is removed and added back for the chosen mode.
        /// </summary>
        public void ResetView(ViewportViewMode mode)
        {
            var item = GetFirstItem();
            if (item != null)
            {
                Renderer.DrawOff();
                Renderer.GetRenderWindow().MakeCurrent();
                Renderer.RemoveAllViewProps();
                // Only the first occupied slot gets FusionOff; every other slot gets FusionOn.
                foreach (RenderItem ri in RenderItems)
                {
                    if (item != ri) ri.FusionOn(); else ri.FusionOff();
                }
                switch (mode)
                {
                    // Puts the camera at "L", points the view-up toward "S" and steps slices
                    // toward "R". The screen labels then read S/I at top and bottom and A/P at
                    // left and right.
                    case ViewportViewMode.SAG:
                        if (Reslice)
                        {
                            SetView(item, "L", "S", "R");
                        }
                        else
                        {
                            SetClosestView(item, "L", "S", "R");
                        }
                        if (item.Item.HasAnatomicalInformation && showPatientOrientation)
                        {
                            SetAnatomicalLabels("S", "I", "A", "P");
                        }
                        Camera.SetParallelProjection(1);
                        Renderer.AddViewProp(Stack);
                        // In parallel projection the scale is half the visible height in world
                        // units, so a largest dimension of 256 gives 128 and the whole extent fits
                        // vertically.
                        Camera.SetParallelScale(item.Item.Geometry.LargestDimension / 2.0);
                        // Must follow SetView, because SetSlicing reads the new SliceVector. The
                        // brush normal is then aligned with that same vector.
                        SetSlicing(item);
                        brushSource.SetNormal(SliceVector[0], SliceVector[1], SliceVector[2]);
                        Renderer.AddActor(brushActor);
                        Renderer.AddActor(valueTextActor);
                        break;
                    case ViewportViewMode.COR:
                        if (Reslice)
                        {
                            SetView(item, "A", "S", "P");
                        }
                        else
                        {
                            SetClosestView(item, "A", "S", "P");
                        }
                        if (item.Item.HasAnatomicalInformation && showPatientOrientation)
                        {
                            SetAnatomicalLabels("S", "I", "R", "L");
                        }
                        Camera.SetParallelProjection(1);
                        Renderer.AddViewProp(Stack);
                        Camera.SetParallelScale(item.Item.Geometry.LargestDimension / 2.0);
                        SetSlicing(item);
                        brushSource.SetNormal(SliceVector[0], SliceVector[1], SliceVector[2]);
                        Renderer.AddActor(brushActor);
                        Renderer.AddActor(valueTextActor);
                        break;
                    case ViewportViewMode.AX:
                        if (Reslice)
                        {
                            SetView(item, "I", "A", "S");
                        }
                        else
                        {
                            SetClosestView(item, "I", "A", "S");
                        }
                        if (item.Item.HasAnatomicalInformation && showPatientOrientation)
                        {
                            SetAnatomicalLabels("A", "P", "R", "L");
                        }
                        Camera.SetParallelProjection(1);
                        Renderer.AddViewProp(Stack);
                        Camera.SetParallelScale(item.Item.Geometry.LargestDimension / 2.0);
                        SetSlicing(item);
                        brushSource.SetNormal(SliceVector[0], SliceVector[1], SliceVector[2]);
                        Renderer.AddActor(brushActor);
                        Renderer.AddActor(valueTextActor);
                        break;
                    // Perspective 3D view, with the volume of every occupied slot added instead of
                    // the stack, brush and value text.
                    case ViewportViewMode.XYZ:
                        Camera.SetParallelProjection(0);
                        SetView(item, "A", "S", "P");
                        foreach (RenderItem ri in RenderItems)
                        {
                            if (ri.Item != null)
                            {
                                Renderer.AddVolume(ri.Volume);
                                // Setting EditClip to false and back to true makes its setter run
                                // again after RemoveAllViewProps has cleared the renderer.
                                if (ri.EditClip)
                                {
                                    ri.EditClip = false;
                                    ri.EditClip = true;
                                }
                            }
                        }
                        // Frames all added volumes, replacing the distance from SetView while
                        // keeping its view direction.
                        Renderer.ResetCamera();
                        break;
                }
                // The text block is added when patient details exist and are enabled, or whenever
                // item names are enabled.
                if ((item.Item.HasPatientInformation && showPatientInformation) || showItemNames)
                {
                    SetPatientLabels(item.Item.Image4DInfo);
                }
                Renderer.DrawOn();
                Renderer.ResetCameraClippingRange();
                // slicePositions was set by SetSlicing in the 2D modes. The XYZ case never calls
                // SetSlicing, so it uses the array only when an earlier 2D reset has filled it and
                // set CurrentSlice within it; otherwise the focal point from SetView is kept.
                if (slicePositions != null)
                {
                    SetFocalPoint(slicePositions[CurrentSlice]);
                }
                return;
            }
            Clear();
        }

        /// <summary>
        /// The position is in display pixels, because the constructor set display coordinates for
        /// this actor; the text sits 20 pixels right of and above the given point. Renders at once.
        /// </summary>
        public void SetValueText(string text, int x, int y)
        {
            if (valueTextActor != null)
            {
                valueTextActor.SetInput(text);
                valueTextActor.GetPositionCoordinate().SetValue(x + 20.0, y + 20.0);
                Render();
            }
        }

        /// <summary>
        /// Clears and re-renders only when text is showing, so repeated calls while nothing is
        /// shown cost no render.
        /// </summary>
        public void HideValue()
        {
            if (valueTextActor != null && valueTextActor.GetInput().Length > 0)
            {
                valueTextActor.SetInput("");
                Render();
            }
        }

        /// <summary>
        /// Adds 100 red spheres whose centres and radii come from Mathematics.randn.
        /// </summary>
        public void AddTestScene()
        {
            for (int i = 0; i < 100; i++)
            {
                var p = new Vector3(Mathematics.randn(0, 2), Mathematics.randn(0, 2), Mathematics.randn(0, 2));
                AddSphere(Color.Red, p, Mathematics.randn(1, 0.2));
            }
        }

        /// <summary>
        /// Builds a separate source, mapper and actor for each sphere. The actor is not kept, so
        /// only RemoveAllViewProps (through ResetView or Clear) takes it away.
        /// </summary>
        private void AddSphere(Color c, Vector3 position, double radius)
        {
            var src = vtkSphereSource.New();
            src.SetCenter(position[0], position[1], position[2]);
            src.SetRadius(radius);
            var sop = vtkPolyDataMapper.New();
            sop.SetInputConnection(src.GetOutputPort());
            var act = vtkActor.New();
            act.SetMapper(sop);
            act.GetProperty().SetColor(c.R / 255.0, c.G / 255.0, c.B / 255.0);
            act.GetProperty().SetShading(1);
            act.GetProperty().SetAmbient(0.3);
            act.GetProperty().SetDiffuse(1.0);
            act.GetProperty().SetSpecular(1.0);
            Renderer.AddActor(act);
        }

        /// <summary>
        /// Creates the render passes, brush, single headlight, image stack, the 25 slots and the
        /// text actors. Order matters: brushSource exists before SetBrushRadius, and the text
        /// actors exist before ShowPatientOrientation runs ResetView. With no items, that ResetView
        /// falls through to Clear.
        /// </summary>
        public MiceRenderer(vtkOpenGLRenderer renderer, string title)
        {
            Title = title;
            this.Renderer = renderer;
            renderWindow = Renderer.GetRenderWindow();

            basicPasses = vtkRenderStepsPass.New();
            dofPass = vtkDepthOfFieldPass.New();
            // Depth of field is drawn over the normal passes, so the basic pass becomes its
            // delegate; the renderer starts on the basic pass alone.
            dofPass.SetDelegatePass(basicPasses);
            dofPass.AutomaticFocalDistanceOn();
            Renderer.GetInformation();
            renderer.SetPass(basicPasses);
            brushSource = vtkRegularPolygonSource.New();
            brushSource.GeneratePolygonOff();
            brushSource.SetNumberOfSides(50);
            SetBrushRadius(10.0);
            brushMapper = vtkPolyDataMapper.New();
            brushMapper.SetInputConnection(brushSource.GetOutputPort());
            
            brushActor = vtkActor.New();
            brushActor.SetMapper(brushMapper);
            brushActor.GetProperty().SetOpacity(0.8);
            Camera = Renderer.GetActiveCamera();
            // Replaces VTK's automatic lighting with one white headlight plus 0.2 ambient.
            Renderer.AutomaticLightCreationOff();
            Renderer.RemoveAllLights();
            Renderer.UseShadowsOn();
            var light = vtkOpenGLLight.New();
            light.SetLightTypeToHeadlight();
            light.SetPosition(0, 1, 1);
            light.SetAmbientColor(1, 1, 1);
            light.SetSpecularColor(1, 1, 1);
            light.SetDiffuseColor(1, 1, 1);
            Renderer.AddLight(light);
            Renderer.SetAmbient(0.2, 0.2, 0.2);
            Stack = vtkImageStack.New();
            Stack.GetProperty().SetInterpolationTypeToLinear();
            maxNumberOfItems = 25;
            RenderItems = new RenderItem[maxNumberOfItems];

            // Each slot renders the window through ItemRenderRequest, attaches its clip box widget
            // to the window's interactor and takes its index as its layer.
            for (int i = 0; i < maxNumberOfItems; i++)
            {
                var ri = new RenderItem();
                ri.RenderRequest += ItemRenderRequest;
                ri.ClipBoxWidget.SetInteractor(Renderer.GetRenderWindow().GetInteractor());
                RenderItems[i] = ri;
                ri.SetLayer(i);
            }

            for (int i = 1; i < maxNumberOfItems; i++)
            {
                RenderItems[i].SetLayer(i);
            }
            Renderer.InteractiveOff();

            // Labels start white; the cached components (all 1.0) colour the value and patient
            // text.
            labelColor = Color.FromArgb(255, 255, 255, 255);
            labelColorR = labelColor.R / 255.0;
            labelColorG = labelColor.G / 255.0;
            labelColorB = labelColor.B / 255.0;
            topTextActor = vtkTextActor.New();
            bottomTextActor = vtkTextActor.New();
            leftTextActor = vtkTextActor.New();
            rightTextActor = vtkTextActor.New();
            noImageTextActor = vtkTextActor.New();
            titleTextActor = vtkTextActor.New();

            topTextActor.GetTextProperty().ShadowOn();
            bottomTextActor.GetTextProperty().ShadowOn();
            leftTextActor.GetTextProperty().ShadowOn();
            rightTextActor.GetTextProperty().ShadowOn();
            valueTextActor = vtkTextActor.New();
            valueTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
            valueTextActor.GetTextProperty().SetFontFamilyToArial();
            valueTextActor.GetTextProperty().SetJustificationToLeft();
            valueTextActor.GetTextProperty().SetVerticalJustificationToTop();
            valueTextActor.GetTextProperty().SetFontSize(10);
            valueTextActor.GetTextProperty().SetBold(1);
            valueTextActor.GetTextProperty().ShadowOn();
            valueTextActor.SetInput("");
            // Display coordinates let SetValueText place the text in pixels; the patient block is
            // pinned near the top-left corner in normalized viewport units.
            valueTextActor.GetPositionCoordinate().SetCoordinateSystemToDisplay();
            patientTextActor = vtkTextActor.New();
            patientTextActor.GetTextProperty().SetColor(labelColorR, labelColorG, labelColorB);
            patientTextActor.GetTextProperty().SetFontFamilyToArial();
            patientTextActor.GetTextProperty().SetJustificationToLeft();
            patientTextActor.GetTextProperty().SetVerticalJustificationToTop();
            patientTextActor.GetTextProperty().SetFontSize(12);
            patientTextActor.GetTextProperty().SetBold(1);
            patientTextActor.GetTextProperty().ShadowOn();
            patientTextActor.SetInput("");
            patientTextActor.GetPositionCoordinate().SetCoordinateSystemToNormalizedViewport();
            patientTextActor.GetPositionCoordinate().SetValue(0.02, 0.98);
            annotatedCubeActor = vtkAnnotatedCubeActor.New();
            annotatedCubeActor.SetXPlusFaceText("R");
            annotatedCubeActor.SetXMinusFaceText("L");
            annotatedCubeActor.SetYMinusFaceText("H");
            annotatedCubeActor.SetYPlusFaceText("F");
            annotatedCubeActor.SetZMinusFaceText("P");
            annotatedCubeActor.SetZPlusFaceText("A");
            annotatedCubeActor.GetTextEdgesProperty().SetColor(1, 1, 0);
            annotatedCubeActor.GetTextEdgesProperty().SetLineWidth(2);
            annotatedCubeActor.GetCubeProperty().SetColor(0, 0, 1);
            // Both background colours start black; later assignments reach the renderer through
            // the property setters.
            BackColorOne = Color.Black;
            BackColorTwo = Color.Black;
            AAFrames = 0;
            ShowPatientOrientation = true;
            ShowVoxelValue = true;
            Clear();
        }

        /// <summary>
        /// Draws three unit axes at the origin (red X, green Y, yellow Z, width 3), then a grid in
        /// the y = 0 plane. For size 5 that is 11 lines along Z and 11 along X, each spanning −5 to
        /// 5.
        /// </summary>
        public void AddGrid(int size)
        {
            AddLineToRenderer(Vector3.Zero, new Vector3(1.0, 0, 0), 1, 0, 0, 3);
            AddLineToRenderer(Vector3.Zero, new Vector3(0, 1.0, 0), 0, 1, 0, 3);
            AddLineToRenderer(Vector3.Zero, new Vector3(0, 0, 1.0), 1, 1, 0, 3);

            for (int i = -size; i <= size; i++)
            {
                AddLineToRenderer(new Vector3(i, 0, -size),
                    new Vector3(i, 0, size),
                    0.5, 0.5, 0.5);
                AddLineToRenderer(new Vector3(-size, 0, i),
                    new Vector3(size, 0, i),
                    0.5, 0.5, 0.5);
            }
        }

        /// <summary>
        /// Renders the whole window, including any other renderers it holds, not just this one.
        /// </summary>
        public void Render()
        {
            renderWindow.Render();
        }

        /// <summary>
        /// Counts slices by projecting the corner points onto the slice direction. With unit
        /// voxels, SliceVector (0,0,1) and corner z from 0 to 99, the extent is 99, so MaxSlice =
        /// 98 and CurrentSlice = 49. With Reslice on, the range pads to 103, giving MaxSlice 102
        /// and CurrentSlice 51. The extent array holds eight corner projections.
        /// </summary>
        private void SetSlicing(RenderItem item)
        {
            var normalizedVoxel = SliceVector / item.Item.Geometry.VoxelSizes;
            var geometricalExtentVector = new double[8];
            var ind = 0;
            foreach (var corner in item.Item.Geometry.CornerPoints)
            {
                geometricalExtentVector[ind] = corner.DotProduct(normalizedVoxel);
                ind++;
            }
            SliceThickness = SliceVector.Norm();
            var maxVal = geometricalExtentVector.Max();
            var minVal = geometricalExtentVector.Min();
            if (Reslice)
            {
                maxVal += 2 * SliceThickness;
                minVal -= 2 * SliceThickness;
            }
            var geometricalExtent = (maxVal - minVal) / SliceVector.Norm();
            MaxSlice = (int)Math.Ceiling(geometricalExtent) - 1;
            CurrentSlice = (int)Math.Floor(MaxSlice / 2.0);
            SlabThickness = 0.0;
            slicePositions = new Vector3[MaxSlice + 1];
            // Index 0 starts CurrentSlice steps ahead of the centre and each index steps back by
            // one SliceVector, so slicePositions[CurrentSlice] is exactly CenterVoxel.
            var sp = item.Item.Geometry.CenterVoxel + SliceVector * CurrentSlice;
            for (int i = 0; i < MaxSlice + 1; i++)
            {
                slicePositions[i] = sp - i * SliceVector;
            }
        }

        /// <summary>
        /// Returns the lowest-index occupied slot, or null. That slot supplies the geometry, the
        /// labels and the unfused base for ResetView.
        /// </summary>
        public RenderItem GetFirstItem()
        {
            foreach (var ri in RenderItems)
            {
                if (ri.Item != null)
                {
                    return ri;
                }
            }
            return null;
        }

        /// <summary>
        /// Returns the Layer of the first empty slot (equal to its index), or −1 when all 25 are
        /// occupied.
        /// </summary>
        public int FindEmptyLayer()
        {
            foreach (RenderItem ri in RenderItems)
            {
                if (ri.Item == null)
                {
                    return ri.Layer;
                }
            }
            return -1;
        }

        /// <summary>
        /// Maps each anatomical name through ClosestAxialPoints to a geometrical point key, then
        /// defers to SetView.
        /// </summary>
        private void SetClosestView(RenderItem item, string cameraPoint, string viewUpPoint, string sliceVectorPoint)
        {
            SetView(item, item.Item.Geometry.ClosestAxialPoints[cameraPoint],
                    item.Item.Geometry.ClosestAxialPoints[viewUpPoint],
                    item.Item.Geometry.ClosestAxialPoints[sliceVectorPoint]);
        }

        /// <summary>
        /// Puts the camera at the named point and looks at the volume centre, with the view-up
        /// pointing from the centre toward the up point. SliceVector is the unit direction toward
        /// the slice point scaled by the voxel sizes. The component index from AbsoluteMaxIndex
        /// picks the data plane: 0 gives YZ, 1 gives XZ and 2 gives XY, so (0.1, −0.9, 0.2) gives
        /// XZ.
        /// </summary>
        private void SetView(RenderItem item, string cameraPoint, string viewUpPoint, string sliceVectorPoint)
        {
            cameraPosition = item.Item.Geometry.GeometricalPoints[cameraPoint];
            ViewUp = (item.Item.Geometry.GeometricalPoints[viewUpPoint] - item.Item.Geometry.CenterVoxel).Normalize();
            SliceVector = (item.Item.Geometry.GeometricalPoints[sliceVectorPoint] -
                           item.Item.Geometry.CenterVoxel).Normalize() * item.Item.Geometry.VoxelSizes;
            Camera.SetPosition(cameraPosition[0], cameraPosition[1], cameraPosition[2]);
            SetFocalPoint(item.Item.Geometry.CenterVoxel);
            BrushOffsetVector = SliceVector * 0.1;
            Camera.SetViewUp(ViewUp[0], ViewUp[1], ViewUp[2]);
            switch (SliceVector.AbsoluteMaxIndex())
            {
                case 0:
                    DataPlane = ImagePlane.YZ;
                    break;

                case 1:
                    DataPlane = ImagePlane.XZ;
                    break;

                case 2:
                    DataPlane = ImagePlane.XY;
                    break;
            }
            SliceThickness = SliceVector.Norm();
        }

        /// <summary>
        /// Places the four labels at top centre, bottom centre, left middle and right middle in
        /// normalized viewport units, font 12, using the cached label colour.
        /// </summary>
        private void SetAnatomicalLabels(string up, string down, string left, string right)
        {
            ModifyAndAddTextActor(topTextActor, up, 0.5, 0.98, labelColorR, labelColorG, labelColorB, 12);
            ModifyAndAddTextActor(bottomTextActor, down, 0.5, 0.04, labelColorR, labelColorG, labelColorB, 12);
            ModifyAndAddTextActor(leftTextActor, left, 0.03, 0.5, labelColorR, labelColorG, labelColorB, 12);
            ModifyAndAddTextActor(rightTextActor, right, 0.97, 0.5, labelColorR, labelColorG, labelColorB, 12);
        }

        /// <summary>
        /// Builds the corner text. Each patient field appears only when it is not blank after
        /// trimming. Names run from the highest slot index down, are numbered Layer + 1 and skip
        /// ROI slots, so items in slots 0 and 2 read "3: …" then "1: …". Trailing newlines are
        /// trimmed. The text is encoded with the default system encoding and decoded as UTF-8
        /// before display.
        /// </summary>
        private void SetPatientLabels(MetaData data)
        {
            var s = "";
            if (showPatientInformation)
            {
                if (data.PatientID.Trim().Length > 0)
                {
                    s += "ID: " + data.PatientID + "\n";
                }
                if (data.PatientName.Trim().Length > 0)
                {
                    s += "Name: " + data.PatientName + "\n";
                }
                if (data.SeriesDate.Trim().Length > 0)
                {
                    s += "Date: " + data.SeriesDate + "\n";
                }
                if (data.PatientAge.Trim().Length > 0)
                {
                    s += "Age: " + data.PatientAge + "\n";
                }
                if (data.PatientSex.Trim().Length > 0)
                {
                    s += "Sex: " + data.PatientSex + "\n";
                }
                if (data.PatientWeight.Trim().Length > 0)
                {
                    s += "Weight: " + data.PatientWeight + "\n";
                }
            }
            if (showItemNames)
            {
                if (s.Length > 0) s += "\n\n";
                foreach (var ri in Enumerable.Reverse(RenderItems))
                {
                    if (ri.Item != null && !ri.IsRoi)
                    {
                        s += (ri.Layer + 1) + ": " + ri.Item.Name + "\n";
                    }
                }
            }
            s = s.TrimEnd('\n');
            patientTextActor.SetInput(
                 System.Text.Encoding.UTF8.GetString(
                     Encoding.Default.GetBytes(s)));
            Renderer.AddActor(patientTextActor);
        }

        /// <summary>
        /// Spline painting hides the brush outline and other modes show it; the value readout is
        /// hidden in either case until PaintOff.
        /// </summary>
        public void PaintOn(VisualizationPaintMode mode)
        {
            if (mode == VisualizationPaintMode.Spline)
            {
                brushActor.SetVisibility(0);
            }
            else
            {
                brushActor.SetVisibility(1);
            }
            valueTextActor.SetVisibility(0);
            Render();
        }

        public void PaintOff()
        {
            brushActor.SetVisibility(0);
            valueTextActor.SetVisibility(1);
            Render();
        }

        /// <summary>
        /// The title uses viewport pixel coordinates (50, 120) at font 150 in dark grey, while the
        /// placeholder is centred in normalized units.
        /// </summary>
        private void SetNoImageTextActor()
        {
            ModifyAndAddTextActor(titleTextActor, Title, 50, 120, 0.1, 0.1, 0.1, 150, false);
            ModifyAndAddTextActor(noImageTextActor, "DRAG ITEMS HERE", 0.5, 0.5, 0.2, 0.2, 0.2, 16);
        }

        /// <summary>
        /// Replaces the justification the constructor set with centred/top. Positions are
        /// normalized viewport units by default and pixels when normalized is false.
        /// </summary>
        private void ModifyAndAddTextActor(vtkTextActor textActor, string text, double xPos, double yPos,
            double r, double g, double b, int fontsize, bool normalized = true)
        {
            textActor.GetTextProperty().SetColor(r, g, b);
            textActor.GetTextProperty().SetFontFamilyToArial();
            textActor.GetTextProperty().SetJustificationToCentered();
            textActor.GetTextProperty().SetVerticalJustificationToTop();
            textActor.GetTextProperty().SetFontSize(fontsize);
            textActor.GetTextProperty().SetBold(1);
            textActor.SetInput(text);
            if (normalized)
            {
                textActor.GetPositionCoordinate().SetCoordinateSystemToNormalizedViewport();
            }
            else
            {
                textActor.GetPositionCoordinate().SetCoordinateSystemToViewport();
            }
            textActor.GetPositionCoordinate().SetValue(xPos, yPos);
            Renderer.AddActor(textActor);
        }

        /// <summary>
        /// Draws magenta lines from the centre to the six anatomical display points, with green
        /// letters. When the "X-" and "AX-" geometrical points differ, red lines and labels are
        /// added for the X/Y/Z points as well.
        /// </summary>
        public void AddInfo(RenderItem item)
        {
            if (item.Item != null)
            {
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["A"], 1, 0, 1);
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["P"], 1, 0, 1);
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["R"], 1, 0, 1);
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["L"], 1, 0, 1);
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["S"], 1, 0, 1);
                AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["I"], 1, 0, 1);
                AddText("A", item.Item.Geometry.AxialDisplayPoints["A"], 0, 1, 0);
                AddText("P", item.Item.Geometry.AxialDisplayPoints["P"], 0, 1, 0);
                AddText("R", item.Item.Geometry.AxialDisplayPoints["R"], 0, 1, 0);
                AddText("L", item.Item.Geometry.AxialDisplayPoints["L"], 0, 1, 0);
                AddText("S", item.Item.Geometry.AxialDisplayPoints["S"], 0, 1, 0);
                AddText("I", item.Item.Geometry.AxialDisplayPoints["I"], 0, 1, 0);
                if (item.Item.Geometry.GeometricalPoints["X-"] != item.Item.Geometry.GeometricalPoints["AX-"])
                {
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["X-"], 1, 0, 0);
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["X+"], 1, 0, 0);
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["Y-"], 1, 0, 0);
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["Y+"], 1, 0, 0);
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["Z-"], 1, 0, 0);
                    AddLineToRenderer(item.Item.Geometry.CenterVoxel, item.Item.Geometry.AxialDisplayPoints["Z+"], 1, 0, 0);
                    AddText("X-", item.Item.Geometry.AxialDisplayPoints["X-"], 1, 0, 0);
                    AddText("X+", item.Item.Geometry.AxialDisplayPoints["X+"], 1, 0, 0);
                    AddText("Y-", item.Item.Geometry.AxialDisplayPoints["Y-"], 1, 0, 0);
                    AddText("Y+", item.Item.Geometry.AxialDisplayPoints["Y+"], 1, 0, 0);
                    AddText("Z-", item.Item.Geometry.AxialDisplayPoints["Z-"], 1, 0, 0);
                    AddText("Z+", item.Item.Geometry.AxialDisplayPoints["Z+"], 1, 0, 0);
                }
            }
        }

        /// <summary>
        /// A vtkFollower keeps the text facing the camera. Full ambient light with shading off
        /// gives one flat colour whatever the lighting.
        /// </summary>
        public void AddText(string text, Vector3 position, double r, double g, double b, double size)
        {
            var textSource = vtkTextSource.New();
            textSource.SetText(text);
            textSource.BackingOff();
            textSource.Update();
            var mapper = vtkPolyDataMapper.New();
            mapper.SetInputConnection(textSource.GetOutputPort());

            var textActor = vtkFollower.New();
            textActor.SetMapper(mapper);
            textActor.SetCamera(Camera);
            textActor.GetProperty().SetAmbientColor(r, g, b);
            textActor.GetProperty().SetDiffuseColor(r, g, b);
            textActor.GetProperty().SetSpecularColor(r, g, b);
            textActor.GetProperty().SetAmbient(1.0);
            textActor.GetProperty().ShadingOff();
            textActor.SetScale(size);
            textActor.SetPosition(position[0], position[1], position[2]);
            Renderer.AddActor(textActor);
        }

        public void AddText(string text, Vector3 position, double r, double g, double b)
        {
            AddText(text, position, r, g, b, 1.0);
        }

        /// <summary>
        /// Every slot whose Item is vi gets UpdateData(true); nothing happens when no slot holds
        /// it.
        /// </summary>
        internal void UpdateData(VisualizationItem vi)
        {
            var f = false;
            foreach (var ri in RenderItems)
            {
                if (ri.Item == vi)
                {
                    f = true;
                    break;
                }
            }
            if (f)
            {
                foreach (var ri in RenderItems)
                {
                    if (ri.Item == vi)
                    {
                        ri.UpdateData(true);
                    }
                }
            }
        }

        public void SetBrushRadius(double r)
        {
            brushSource.SetRadius(r);
        }

        public void SetBrushColor(double r, double g, double b)
        {
            brushActor.GetProperty().SetDiffuseColor(r, g, b);
        }

        /// <summary>
        /// Pulls the brush back by a tenth of a slice step. SliceVector (0,0,2) gives offset
        /// (0,0,0.2), so a pick at z = 50 draws the ring at z = 49.8.
        /// </summary>
        public void SetBrushPosition(double[] pos)
        {
            brushSource.SetCenter(pos[0] - BrushOffsetVector[0],
                pos[1] - BrushOffsetVector[1], pos[2] - BrushOffsetVector[2]);
        }

        public void AddLineToRenderer(Vector3 center, Vector3 endPoint,
            double r, double g, double b)
        {
            AddLineToRenderer(center, endPoint, r, g, b, 1);
        }

        /// <summary>
        /// Builds an independent line at fixed opacity 0.3 that is not tracked; it stays until the
        /// renderer's props are removed.
        /// </summary>
        public void AddLineToRenderer(Vector3 center, Vector3 endPoint,
            double r, double g, double b, float width)
        {
            var line = vtkLineSource.New();
            line.SetPoint1(center[0], center[1], center[2]);
            line.SetPoint2(endPoint[0], endPoint[1], endPoint[2]);
            line.Update();
            var lineMapper = vtkPolyDataMapper.New();
            lineMapper.SetInputConnection(line.GetOutputPort());
            var lineActor = vtkActor.New();

            lineActor.SetMapper(lineMapper);
            lineActor.GetProperty().SetLineWidth(width);
            lineActor.GetProperty().SetDiffuseColor(r, g, b);
            lineActor.GetProperty().SetOpacity(0.3);
            Renderer.AddActor(lineActor);
        }

        /// <summary>
        /// A point source with radius 0 places its points at the centre, drawn at the given pixel
        /// size and opacity.
        /// </summary>
        public void AddpointToRenderer(Vector3 center,
            double a, double r, double g, double b, float size)
        {
            var point = vtkPointSource.New();
            point.SetCenter(center[0], center[1], center[2]);
            point.SetRadius(0.0);
            var pointMapper = vtkPolyDataMapper.New();
            pointMapper.SetInputConnection(point.GetOutputPort());
            var pointActor = vtkActor.New();

            pointActor.SetMapper(pointMapper);
            pointActor.GetProperty().SetPointSize(size);
            pointActor.GetProperty().SetDiffuseColor(r, g, b);
            pointActor.GetProperty().SetOpacity(a);
            Renderer.AddActor(pointActor);
        }

        public void AddSphereToRenderer(Vector3 center,
            double a, double r, double g, double b, float radius)
        {
            var sphere = vtkSphereSource.New();
            sphere.SetCenter(center[0], center[1], center[2]);
            sphere.SetRadius((double)radius);
            var pointMapper = vtkPolyDataMapper.New();
            pointMapper.SetInputConnection(sphere.GetOutputPort());
            var pointActor = vtkActor.New();

            pointActor.SetMapper(pointMapper);
            pointActor.GetProperty().SetDiffuseColor(r, g, b);
            pointActor.GetProperty().SetOpacity(a);
            Renderer.AddActor(pointActor);
        }

        /// <summary>
        /// Lets any slot trigger a render of the whole window through its RenderRequest event.
        /// </summary>
        private void ItemRenderRequest(object sender, EventArgs e)
        {
            this.Renderer.GetRenderWindow().Render();
        }

        /// <summary>
        /// Sets the mode on all 25 slots, empty ones included.
        /// </summary>
        public void SetBlendMode(BlendMode mode)
        {
            foreach (RenderItem ri in RenderItems)
            {
                ri.BlendingMode = mode;
            }
        }

        /// <summary>
        /// Removes every prop, takes each occupied slot's slice out of the stack before clearing
        /// that slot, zeroes the count and shows the title and placeholder text. slicePositions is
        /// left as it was.
        /// </summary>
        public void Clear()
        {
            Renderer.GetRenderWindow().MakeCurrent();
            Renderer.RemoveAllViewProps();
            foreach (var ri in RenderItems)
            {
                if (ri.Item != null)
                {
                    Stack.RemoveImage(ri.Slice);
                    ri.ClearItem();
                }
            }
            NumberOfItems = 0;
            SetNoImageTextActor();
        }

        /// <summary>
        /// Makes this renderer cover the whole window and records that state in IsFullScreen.
        /// </summary>
        public void SetViewportFull()
        {
            IsFullScreen = true;
            this.Renderer.SetViewport(0, 0, 1, 1);
        }

        /// <summary>
        /// Swaps the slot with the one at the next lower index and renumbers both, keeping index
        /// equal to Layer, then rebuilds the view. A slot already at layer 0 returns false. Lower
        /// indices are taken first by GetFirstItem.
        /// </summary>
        public bool SetLayerUp(RenderItem item)
        {
            if (item.Layer > 0)
            {
                RenderItems[item.Layer] = RenderItems[item.Layer - 1];
                RenderItems[item.Layer].SetLayer(item.Layer);
                RenderItems[item.Layer - 1] = item;
                RenderItems[item.Layer - 1].SetLayer(item.Layer - 1);
                ViewMode = viewMode;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Swaps the slot with the next higher index; a slot at the last index (24) or with Layer
        /// −1 returns false.
        /// </summary>
        public bool SetLayerDown(RenderItem item)
        {
            if (item.Layer > -1 && item.Layer < maxNumberOfItems - 1)
            {
                RenderItems[item.Layer] = RenderItems[item.Layer + 1];
                RenderItems[item.Layer].SetLayer(item.Layer);
                RenderItems[item.Layer + 1] = item;
                RenderItems[item.Layer + 1].SetLayer(item.Layer + 1);
                ViewMode = viewMode;
                return true;
            }
            return false;
        }
        
        /// <summary>
        /// Only XYZ mode adds volumes to the renderer, so only that mode removes one. Removing the
        /// last item ends in Clear. Otherwise the labels are rebuilt from the new first item, while
        /// the camera and slicing stay as last computed.
        /// </summary>
        public void Remove(RenderItem item)
        {
            if (item.Layer > -1 && item.Item != null)
            {
                if (ViewMode == ViewportViewMode.XYZ)
                {
                    Renderer.RemoveVolume(item.Volume);
                }
                Stack.RemoveImage(item.Slice);
                item.ClearItem();
                NumberOfItems--;
                if (NumberOfItems == 0)
                {
                    Clear();
                }
                else
                {
                    SetPatientLabels(GetFirstItem().Item.Image4DInfo);
                    Render();
                }
            }
        }

        /// <summary>
        /// Puts the whole list into the first empty slot; while NumberOfItems is below 25 an empty
        /// slot exists. Returns false when full. It does not call ResetView, so callers that need
        /// the view rebuilt assign ViewMode, as ClearItems does.
        /// </summary>
        public bool AddItems(List<VisualizationItem> vis)
        {
            var layer = FindEmptyLayer();
            if (NumberOfItems < maxNumberOfItems)
            {
                Renderer.DrawOff();
                RenderItems[layer].SetItems(vis);
                Stack.AddImage(RenderItems[layer].Slice);
                NumberOfItems++;
                var item = GetFirstItem();
                if ((item.Item.HasPatientInformation && showPatientInformation) || showItemNames)
                {
                    SetPatientLabels(item.Item.Image4DInfo);
                }
                Renderer.DrawOn();
                return true;
            }
            return false;
        }

        public bool SetItem(VisualizationItem vi, int layer)
        {
            return SetItems(new List<VisualizationItem>() { vi }, layer);
        }

        /// <summary>
        /// Replaces or fills a given slot. An occupied slot loses its old slice first and the count
        /// stays the same; an empty slot raises the count. An out-of-range layer returns false.
        /// Success ends with a full ResetView.
        /// </summary>
        public bool SetItems(List<VisualizationItem> vi, int layer)
        {
            if (layer > -1 && layer < maxNumberOfItems)
            {
                Renderer.DrawOff();
                if (RenderItems[layer].Item != null)
                {
                    Stack.RemoveImage(RenderItems[layer].Slice);
                    RenderItems[layer].ClearItem();
                }
                else if (NumberOfItems < maxNumberOfItems)
                {
                    NumberOfItems++;
                }
                else
                {
                    return false;
                }
                RenderItems[layer].SetItems(vi);
                Stack.AddImage(RenderItems[layer].Slice);
                RenderItems[layer].SetLayer(layer);
                ResetView(ViewMode);
                return true;
            }
            return false;
        }

        /// <summary>
        /// Passes the frame to every slot, empty ones included; this variant uses the slots'
        /// SetFrameNoRender, while SetFrame uses their SetFrame.
        /// </summary>
        public void SetFrameNoRender(int frame)
        {
            foreach (RenderItem item in RenderItems)
            {
                item.SetFrameNoRender(frame);
            }
        }

        public void SetFrame(int frame)
        {
            foreach (RenderItem item in RenderItems)
            {
                item.SetFrame(frame);
            }
        }

        /// <summary>
        /// Returns the first slot whose Item equals vi; passing null therefore returns the first
        /// empty slot.
        /// </summary>
        public RenderItem GetRenderItem(VisualizationItem vi)
        {
            foreach (RenderItem item in RenderItems)
            {
                if (item.Item == vi)
                {
                    return item;
                }
            }
            return null;
        }

        public bool AddItem(VisualizationItem vi)
        {
            return AddItems(new List<VisualizationItem>() { vi });
        }

        /// <summary>
        /// Ignores the current slice and any index outside 0..MaxSlice. Moves only the focal point,
        /// shifted by the camera's drift from the SetView position. If SetView placed the camera at
        /// (0,0,−100) and it now sits at (5,0,−100), the focal point becomes slicePositions[slice]
        /// + (5,0,0).
        /// </summary>
        public void SetSlice(int slice)
        {
            if (slice != CurrentSlice && slice >= 0 && slice <= MaxSlice)
            {
                var xx = new Vector3(Camera.GetPosition()) - cameraPosition;
                SetFocalPoint(slicePositions[slice] + xx);
                HideValue();
                CurrentSlice = slice;
            }
        }

        private void SetFocalPoint(Vector3 point)
        {
            Camera.SetFocalPoint(point[0], point[1], point[2]);
        }

        /// <summary>
        /// When any slot holds one of the given items, the scene is rebuilt. Each other slot's Item
        /// is collected, everything is cleared and the collected items are re-added into the lowest
        /// empty slots, so items in slots 0, 3 and 7 with slot 3 removed end up in slots 0 and 1.
        /// The view is refreshed only if something remains; otherwise Clear's placeholder stays.
        /// </summary>
        internal void ClearItems(List<VisualizationItem> visualizationItems)
        {
            var found = false;
            foreach (var ri in RenderItems)
            {
                if (ri.Item != null && visualizationItems.Contains(ri.Item))
                {
                    found = true;
                    break;
                }
            }
            if (found)
            {
                var tmpItems = new List<VisualizationItem>();
                foreach (var ri in RenderItems)
                {
                    if (ri.Item != null && !visualizationItems.Contains(ri.Item))
                    {
                        tmpItems.Add(ri.Item);
                    }
                }
                Clear();
                foreach (var tmpi in tmpItems)
                {
                    AddItem(tmpi);
                }
                if (tmpItems.Count > 0)
                {
                    ViewMode = viewMode;
                }
            }
        }
    }
}
