// Stand-in for Kitware.VTK's rendering (window control, window, renderer, camera, props, mappers, interaction, widgets, passes, sources): keeps what is set and draws nothing; Picking.cs finds what is under the mouse and fits the camera.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace Kitware.VTK
{
    /// <summary>
    /// An empty panel holding a render window that already has one renderer and an interactor. Mouse and keys go to
    /// the interactor and its style as VTK's do (positions from the bottom-left corner, left drag is window/level).
    /// </summary>
    public class RenderWindowControl : UserControl
    {
        public vtkRenderWindow RenderWindow { get; } = new vtkRenderWindow();

        public RenderWindowControl()
        {
            SetStyle(ControlStyles.Selectable, true);
            RenderWindow.AddRenderer(new vtkRenderer());
            RenderWindow.Control = this;
        }

        vtkRenderWindowInteractor Interactor => RenderWindow.GetInteractor();
        vtkInteractorObserver Style => Interactor.Kept<vtkInteractorObserver>("InteractorStyle", null);
        bool ImageStyle => Style is vtkInteractorStyleImage;

        void At(MouseEventArgs e) { Interactor.EventPosition = new[] { e.X, ClientSize.Height - 1 - e.Y }; }

        protected override void OnMouseDown(MouseEventArgs e)
        {
            base.OnMouseDown(e);
            Focus();
            At(e);
            if (e.Button != MouseButtons.Left) return;
            Interactor.Fire("LeftButtonPress");
            if (ImageStyle) Style.Fire("StartWindowLevel");
        }

        protected override void OnMouseUp(MouseEventArgs e)
        {
            base.OnMouseUp(e);
            At(e);
            if (e.Button == MouseButtons.Left && ImageStyle) Style.Fire("EndWindowLevel");
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            At(e);
            Style?.Fire("MouseMove");
            if (e.Button == MouseButtons.Left && ImageStyle) Style.Fire("WindowLevel");
        }

        protected override void OnMouseWheel(MouseEventArgs e)
        {
            base.OnMouseWheel(e);
            At(e);
            Style?.Fire(e.Delta > 0 ? "MouseWheelForward" : "MouseWheelBackward");
        }

        protected override void OnMouseLeave(EventArgs e)
        {
            base.OnMouseLeave(e);
            Style?.Fire("Leave");
        }

        protected override void OnKeyDown(KeyEventArgs e)
        {
            base.OnKeyDown(e);
            Interactor.KeySym = Sym(e.KeyCode);
            Interactor.Fire("KeyPress");
            Interactor.Fire("Char");
        }

        protected override void OnKeyUp(KeyEventArgs e)
        {
            base.OnKeyUp(e);
            Interactor.KeySym = Sym(e.KeyCode);
            Style?.Fire("KeyRelease");
        }

        /// <summary>VTK's key symbols: "x", "3", "Up", "Alt_L".</summary>
        static string Sym(Keys k)
        {
            if (k >= Keys.A && k <= Keys.Z) return ((char)('a' + (k - Keys.A))).ToString();
            if (k >= Keys.D0 && k <= Keys.D9) return ((char)('0' + (k - Keys.D0))).ToString();
            if (k == Keys.Menu || k == Keys.LMenu) return "Alt_L";
            return k.ToString();
        }
    }

    public class vtkWindow : vtkObject { }

    public class vtkRenderWindow : vtkWindow
    {
        readonly vtkRendererCollection renderers = new vtkRendererCollection();
        readonly vtkRenderWindowInteractor interactor = new vtkRenderWindowInteractor();
        internal Control Control;

        public vtkRendererCollection GetRenderers() { return renderers; }
        public vtkRenderWindowInteractor GetInteractor() { return interactor; }
        public void AddRenderer(vtkRenderer r) { renderers.Items.Add(r); r.Window = this; }
        public void RemoveRenderer(vtkRenderer r) { renderers.Items.Remove(r); }
        public void MakeCurrent() { }
        public void Render() { }
        public void SetAAFrames(int n) { Keep(n); }
        public void SetAlphaBitPlanes(int n) { Keep(n); }
        public void SetLineSmoothing(int n) { Keep(n); }
        public void SetMultiSamples(int n) { Keep(n); }
    }

    public class vtkRendererCollection : vtkObject
    {
        internal readonly List<vtkRenderer> Items = new List<vtkRenderer>();
        public vtkRenderer GetFirstRenderer() { return Items.Count > 0 ? Items[0] : null; }
    }

    public class vtkViewport : vtkObject
    {
        internal readonly List<vtkProp> Props = new List<vtkProp>();
        public void AddViewProp(vtkProp p) { Props.Add(p); }
        public void RemoveAllViewProps() { Props.Clear(); }
        public void GradientBackgroundOn() { Flag(); }
        public void GradientBackgroundOff() { Flag(); }
        public void SetBackground(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetBackground2(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetViewport(double x0, double y0, double x1, double y1) { Keep(new[] { x0, y0, x1, y1 }); }
    }

    public class vtkRenderer : vtkViewport
    {
        readonly vtkCamera camera = new vtkCamera();
        readonly List<vtkLight> lights = new List<vtkLight>();
        internal vtkRenderWindow Window;

        public vtkCamera GetActiveCamera() { return camera; }
        public vtkRenderWindow GetRenderWindow() { return Window; }
        public vtkInformation GetInformation() { return new vtkInformation(); }
        public void AddActor(vtkProp p) { AddViewProp(p); }
        public void AddVolume(vtkProp p) { AddViewProp(p); }
        public void RemoveVolume(vtkProp p) { Props.Remove(p); }
        public void AddLight(vtkLight l) { lights.Add(l); }
        public void RemoveAllLights() { lights.Clear(); }
        public void AutomaticLightCreationOff() { Flag(); }
        public void DrawOn() { Flag(); }
        public void DrawOff() { Flag(); }
        public void InteractiveOff() { Flag(); }
        public void UseShadowsOn() { Flag(); }
        public void UseShadowsOff() { Flag(); }
        public int GetUseShadows() { return Kept("UseShadows", 0); }
        public void SetAmbient(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetPass(vtkRenderPass pass) { Keep(pass); }
        /// <summary>Fits the visible images and poly data: focal point at their centre, distance and parallel scale from their radius.</summary>
        public void ResetCamera()
        {
            double[] b = Picking.Bounds(this);
            if (b == null) return;
            double[] centre = { (b[0] + b[1]) / 2, (b[2] + b[3]) / 2, (b[4] + b[5]) / 2 };
            double radius = 0.5 * Math.Sqrt(Math.Pow(b[1] - b[0], 2) + Math.Pow(b[3] - b[2], 2) + Math.Pow(b[5] - b[4], 2));
            if (radius == 0) radius = 1;
            double[] dop = Mesh.Unit(Mesh.Sub(camera.GetFocalPoint(), camera.GetPosition()));
            double distance = radius / Math.Sin(camera.ViewAngle * Math.PI / 360);
            camera.SetFocalPoint(centre[0], centre[1], centre[2]);
            camera.SetPosition(centre[0] - dop[0] * distance, centre[1] - dop[1] * distance, centre[2] - dop[2] * distance);
            camera.SetParallelScale(radius);
        }
        public void ResetCameraClippingRange() { }
    }

    public class vtkOpenGLRenderer : vtkRenderer
    {
        public static vtkOpenGLRenderer New() { return new vtkOpenGLRenderer(); }
    }

    /// <summary>Position, focal point, view up and parallel scale, moved by Azimuth, Roll and Zoom as VTK's camera moves them.</summary>
    public class vtkCamera : vtkObject
    {
        double[] position = { 0, 0, 1 }, focalPoint = { 0, 0, 0 }, viewUp = { 0, 1, 0 };
        double parallelScale = 1, viewAngle = 30;
        bool parallel;
        internal bool Parallel => parallel;
        internal double ViewAngle => viewAngle;

        public double[] GetPosition() { return (double[])position.Clone(); }
        public double[] GetFocalPoint() { return (double[])focalPoint.Clone(); }
        public double[] GetViewUp() { return (double[])viewUp.Clone(); }
        public double GetParallelScale() { return parallelScale; }
        public double GetDistance() { double[] d = Mesh.Sub(position, focalPoint); return Math.Sqrt(Mesh.Dot(d, d)); }
        public void SetPosition(double x, double y, double z) { position = new[] { x, y, z }; Modified(); }
        public void SetFocalPoint(double x, double y, double z) { focalPoint = new[] { x, y, z }; Modified(); }
        public void SetViewUp(double x, double y, double z) { viewUp = new[] { x, y, z }; Modified(); }
        public void SetParallelScale(double s) { parallelScale = s; Modified(); }
        public void SetParallelProjection(int on) { parallel = on != 0; Modified(); }
        public void ParallelProjectionOn() { SetParallelProjection(1); }
        public void SetFocalDisk(double d) { Keep(d); Modified(); }

        public void Zoom(double factor)
        {
            if (parallel) parallelScale /= factor; else viewAngle /= factor;
            Modified();
        }

        /// <summary>Turns the position about the view up through the focal point.</summary>
        public void Azimuth(double degrees)
        {
            double[] r = Rotate(Mesh.Sub(position, focalPoint), viewUp, degrees);
            position = new[] { focalPoint[0] + r[0], focalPoint[1] + r[1], focalPoint[2] + r[2] };
            Modified();
        }

        /// <summary>Turns the view up about the direction of view.</summary>
        public void Roll(double degrees)
        {
            viewUp = Rotate(viewUp, Mesh.Sub(position, focalPoint), degrees);
            Modified();
        }

        static double[] Rotate(double[] v, double[] axis, double degrees)
        {
            double len = Math.Sqrt(Mesh.Dot(axis, axis)), a = degrees * Math.PI / 180, c = Math.Cos(a), s = Math.Sin(a);
            if (len == 0) return v;
            double[] k = { axis[0] / len, axis[1] / len, axis[2] / len }, kxv = Mesh.Cross(k, v);
            double kv = Mesh.Dot(k, v);
            return new[] { v[0] * c + kxv[0] * s + k[0] * kv * (1 - c), v[1] * c + kxv[1] * s + k[1] * kv * (1 - c), v[2] * c + kxv[2] * s + k[2] * kv * (1 - c) };
        }
    }

    public class vtkLight : vtkObject
    {
        public void SetAmbientColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetDiffuseColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetSpecularColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetPosition(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetLightTypeToHeadlight() { Keep(1, "LightType"); }
    }

    public class vtkOpenGLLight : vtkLight
    {
        public static vtkOpenGLLight New() { return new vtkOpenGLLight(); }
    }

    public class vtkRenderPass : vtkObject { }

    public class vtkRenderStepsPass : vtkRenderPass
    {
        public static vtkRenderStepsPass New() { return new vtkRenderStepsPass(); }
    }

    public class vtkDepthOfFieldPass : vtkRenderPass
    {
        public static vtkDepthOfFieldPass New() { return new vtkDepthOfFieldPass(); }
        public void SetDelegatePass(vtkRenderPass pass) { Keep(pass); }
        public void AutomaticFocalDistanceOn() { Flag(); }
    }

    public class vtkProp : vtkObject
    {
        public void SetVisibility(int visible) { Keep(visible); }
    }

    public class vtkProp3D : vtkProp
    {
        public void SetPosition(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetScale(double s) { Keep(s); }
    }

    public class vtkProperty : vtkObject
    {
        public static vtkProperty New() { return new vtkProperty(); }
        public void SetAmbient(double v) { Keep(v); }
        public void SetDiffuse(double v) { Keep(v); }
        public void SetSpecular(double v) { Keep(v); }
        public void SetOpacity(double v) { Keep(v); }
        public void SetColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetAmbientColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetDiffuseColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetSpecularColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetLineWidth(float w) { Keep(w); }
        public void SetPointSize(float s) { Keep(s); }
        public void SetShading(int on) { Keep(on); }
        public void ShadingOff() { Flag(); }
        public void SetInterpolationToPhong() { Keep(2, "Interpolation"); }
        public void SetRepresentationToPoints() { Keep(0, "Representation"); }
    }

    public class vtkActor : vtkProp3D
    {
        readonly vtkProperty property = new vtkProperty();
        public static vtkActor New() { return new vtkActor(); }
        public vtkProperty GetProperty() { return property; }
        public void SetMapper(vtkMapper m) { Keep(m); }
        public void SetBackfaceProperty(vtkProperty p) { Keep(p); }
    }

    public class vtkFollower : vtkActor
    {
        public static new vtkFollower New() { return new vtkFollower(); }
        public void SetCamera(vtkCamera c) { Keep(c); }
    }

    public class vtkAnnotatedCubeActor : vtkProp3D
    {
        readonly vtkProperty cube = new vtkProperty(), edges = new vtkProperty();
        public static vtkAnnotatedCubeActor New() { return new vtkAnnotatedCubeActor(); }
        public vtkProperty GetCubeProperty() { return cube; }
        public vtkProperty GetTextEdgesProperty() { return edges; }
        public void SetXPlusFaceText(string s) { Keep(s); }
        public void SetXMinusFaceText(string s) { Keep(s); }
        public void SetYPlusFaceText(string s) { Keep(s); }
        public void SetYMinusFaceText(string s) { Keep(s); }
        public void SetZPlusFaceText(string s) { Keep(s); }
        public void SetZMinusFaceText(string s) { Keep(s); }
    }

    public class vtkCoordinate : vtkObject
    {
        public void SetCoordinateSystemToDisplay() { Keep(0, "CoordinateSystem"); }
        public void SetCoordinateSystemToNormalizedViewport() { Keep(3, "CoordinateSystem"); }
        public void SetCoordinateSystemToViewport() { Keep(4, "CoordinateSystem"); }
        public void SetValue(double x, double y) { Keep(new[] { x, y }); }
    }

    public class vtkActor2D : vtkProp
    {
        readonly vtkCoordinate position = new vtkCoordinate();
        public vtkCoordinate GetPositionCoordinate() { return position; }
    }

    public class vtkTextProperty : vtkObject
    {
        public void SetBold(int on) { Keep(on); }
        public void SetColor(double r, double g, double b) { Keep(new[] { r, g, b }); }
        public void SetFontSize(int size) { Keep(size); }
        public void SetFontFamilyToArial() { Keep(0, "FontFamily"); }
        public void SetJustificationToLeft() { Keep(0, "Justification"); }
        public void SetJustificationToCentered() { Keep(1, "Justification"); }
        public void SetVerticalJustificationToTop() { Keep(2, "VerticalJustification"); }
        public void ShadowOn() { Flag(); }
    }

    public class vtkTextActor : vtkActor2D
    {
        readonly vtkTextProperty property = new vtkTextProperty();
        string input;
        public static vtkTextActor New() { return new vtkTextActor(); }
        public vtkTextProperty GetTextProperty() { return property; }
        public void SetInput(string text) { input = text; }
        public string GetInput() { return input; }
    }

    public class vtkAbstractMapper : vtkAlgorithm
    {
        public void SetClippingPlanes(vtkPlanes planes) { Keep(planes); }
        public void RemoveAllClippingPlanes() { Keep(null, "ClippingPlanes"); }
    }

    public class vtkMapper : vtkAbstractMapper
    {
        public void ScalarVisibilityOff() { Flag(); }
    }

    public class vtkPolyDataMapper : vtkMapper
    {
        public static vtkPolyDataMapper New() { return new vtkPolyDataMapper(); }
    }

    public class vtkAbstractVolumeMapper : vtkAbstractMapper { }

    public class vtkOpenGLGPUVolumeRayCastMapper : vtkAbstractVolumeMapper
    {
        public static vtkOpenGLGPUVolumeRayCastMapper New() { return new vtkOpenGLGPUVolumeRayCastMapper(); }
        public void AutoAdjustSampleDistancesOff() { Flag(); }
        public void SetSampleDistance(float d) { Keep(d); }
        public void SetBlendModeToComposite() { Keep(0, "BlendMode"); }
        public void SetBlendModeToMaximumIntensity() { Keep(1, "BlendMode"); }
        public void SetBlendModeToMinimumIntensity() { Keep(2, "BlendMode"); }
        public void SetBlendModeToAdditive() { Keep(3, "BlendMode"); }
    }

    public class vtkImageMapper3D : vtkAbstractMapper
    {
        public void BorderOn() { Flag(); }
        public void SetBorder(int on) { Keep(on); }
        public void SliceAtFocalPointOn() { Flag(); }
        public void SliceFacesCameraOn() { Flag(); }
        public void StreamingOn() { Flag(); }
    }

    public class vtkImageResliceMapper : vtkImageMapper3D
    {
        public static vtkImageResliceMapper New() { return new vtkImageResliceMapper(); }
        public void SetSeparateWindowLevelOperation(int on) { Keep(on); }
        public void SetSlabSampleFactor(int f) { Keep(f); }
        public void SetSlabThickness(double t) { Keep(t); }
        public void SetSlabTypeToMin() { Keep(0, "SlabType"); }
        public void SetSlabTypeToMax() { Keep(1, "SlabType"); }
        public void SetSlabTypeToMean() { Keep(2, "SlabType"); }
        public void SetSlabTypeToSum() { Keep(3, "SlabType"); }
    }

    public class vtkImageProperty : vtkObject
    {
        public void SetInterpolationTypeToNearest() { Keep(0, "InterpolationType"); }
        public void SetInterpolationTypeToLinear() { Keep(1, "InterpolationType"); }
        public void SetInterpolationTypeToCubic() { Keep(2, "InterpolationType"); }
        public void SetLayerNumber(int n) { Keep(n); }
    }

    public class vtkImageSlice : vtkProp3D
    {
        readonly vtkImageProperty property = new vtkImageProperty();
        protected vtkImageMapper3D mapper;
        public static vtkImageSlice New() { return new vtkImageSlice(); }
        public vtkImageProperty GetProperty() { return property; }
        public void SetMapper(vtkImageMapper3D m) { mapper = m; }
        internal vtkImageMapper3D Mapper => mapper;
    }

    public class vtkImageActor : vtkImageSlice
    {
        public static new vtkImageActor New() { return new vtkImageActor { mapper = new vtkImageResliceMapper() }; }
        public vtkImageMapper3D GetMapper() { return mapper; }
    }

    public class vtkImageStack : vtkImageSlice
    {
        readonly List<vtkImageSlice> images = new List<vtkImageSlice>();
        internal IEnumerable<vtkImageSlice> Images => images;
        public static new vtkImageStack New() { return new vtkImageStack(); }
        public void AddImage(vtkImageSlice s) { images.Add(s); }
        public void RemoveImage(vtkImageSlice s) { images.Remove(s); }
    }

    public class vtkVolumeProperty : vtkObject
    {
        public static vtkVolumeProperty New() { return new vtkVolumeProperty(); }
        public void SetColor(vtkColorTransferFunction f) { Keep(f); }
        public void SetScalarOpacity(vtkPiecewiseFunction f) { Keep(f); }
        public void SetDisableGradientOpacity(int on) { Keep(on); }
        public void SetInterpolationTypeToNearest() { Keep(0, "InterpolationType"); }
        public void SetInterpolationTypeToLinear() { Keep(1, "InterpolationType"); }
        public void ShadeOn() { Flag(); }
        public void ShadeOff() { Flag(); }
        public void SetSpecular(double v) { Keep(v); }
        public void SetSpecularPower(double v) { Keep(v); }
        public double GetSpecular() { return Kept("Specular", 0.2); }
        public double GetSpecularPower() { return Kept("SpecularPower", 10.0); }
    }

    public class vtkVolume : vtkProp3D
    {
        vtkAbstractVolumeMapper mapper;
        public static vtkVolume New() { return new vtkVolume(); }
        public void SetMapper(vtkAbstractVolumeMapper m) { mapper = m; }
        public void SetProperty(vtkVolumeProperty p) { Keep(p); }

        /// <summary>The bounds of the mapper's input data.</summary>
        public double[] GetBounds()
        {
            mapper?.Update();
            return (mapper?.Input() as vtkDataSet)?.GetBounds() ?? new double[] { 1, -1, 1, -1, 1, -1 };
        }
    }

    public class vtkAbstractPicker : vtkObject
    {
        protected readonly List<vtkProp> pickList = new List<vtkProp>();
        protected double[] position = new double[3];
        public void AddPickList(vtkProp p) { pickList.Add(p); }
        public void PickFromListOn() { Flag(); }
        public void GetPickPosition(IntPtr xyz) { Marshal.Copy(position, 0, xyz, 3); }
    }

    /// <summary>Picks the voxel of the renderer's image slices (or of those in the pick list) under a display position.</summary>
    public class vtkCellPicker : vtkAbstractPicker
    {
        long cell = -1;
        public static vtkCellPicker New() { return new vtkCellPicker(); }
        public void SetTolerance(double t) { Keep(t); }

        public int Pick(double x, double y, double z, vtkRenderer renderer)
        {
            IEnumerable<vtkImageSlice> slices = Kept("PickFromList", 0) != 0 ? pickList.OfType<vtkImageSlice>() : Picking.Slices(renderer);
            cell = Picking.Pick(renderer, x, y, slices, out position);
            return cell >= 0 ? 1 : 0;
        }

        public long GetCellId() { return cell; }
    }

    public class vtkRenderWindowInteractor : vtkObject
    {
        internal int[] EventPosition = new int[2];
        internal string KeySym = "";
        public void SetInteractorStyle(vtkInteractorObserver style) { Keep(style); }
        public void SetPicker(vtkAbstractPicker picker) { Keep(picker); }
        public void SetEnableRender(bool on) { Keep(on); }
        public void SetKeyCode(sbyte code) { Keep(code); }
        public int GetControlKey() { return 0; }
        public string GetKeySym() { return KeySym; }
        public int[] GetEventPosition() { return (int[])EventPosition.Clone(); }
    }

    public class vtkInteractorObserver : vtkObject
    {
        public void SetInteractor(vtkRenderWindowInteractor i) { Keep(i); }
        public void SetCurrentRenderer(vtkRenderer r) { Keep(r); }
        public void On() { Keep(1, "Enabled"); }
        public void Off() { Keep(0, "Enabled"); }
    }

    public class vtkInteractorStyle : vtkInteractorObserver
    {
        public void AutoAdjustCameraClippingRangeOn() { Flag(); }
        public void OnMouseMove() { }
    }

    public class vtkInteractorStyleImage : vtkInteractorStyle
    {
        public static vtkInteractorStyleImage New() { return new vtkInteractorStyleImage(); }
    }

    public class vtkInteractorStyleSwitch : vtkInteractorStyle
    {
        public static vtkInteractorStyleSwitch New() { return new vtkInteractorStyleSwitch(); }
        public void SetCurrentStyleToTrackballCamera() { Keep(1, "CurrentStyle"); }
    }

    public class vtkWidgetRepresentation : vtkProp
    {
        public void SetPlaceFactor(double f) { Keep(f); }
        public void PlaceWidget(IntPtr bounds) { double[] b = new double[6]; Marshal.Copy(bounds, b, 0, 6); Keep(b); }
    }

    public class vtkBoxRepresentation : vtkWidgetRepresentation
    {
        readonly vtkProperty outline = new vtkProperty();
        public static vtkBoxRepresentation New() { return new vtkBoxRepresentation(); }
        public vtkProperty GetOutlineProperty() { return outline; }
        public void InsideOutOn() { Flag(); }
        public void GetPlanes(vtkPlanes planes) { }
    }

    public class vtkBoxWidget2 : vtkInteractorObserver
    {
        public static vtkBoxWidget2 New() { return new vtkBoxWidget2(); }
        public void SetRepresentation(vtkBoxRepresentation r) { Keep(r); }
    }

    /// <summary>An RGB image of the window's size in black: the stand-in draws nothing.</summary>
    public class vtkWindowToImageFilter : vtkAlgorithm
    {
        vtkRenderWindow window;
        public static vtkWindowToImageFilter New() { return new vtkWindowToImageFilter(); }
        public void SetInput(vtkWindow w) { window = (vtkRenderWindow)w; }
        protected override vtkDataObject NewOutput() { return new vtkImageData(); }

        protected override void Execute()
        {
            vtkImageData im = new vtkImageData();
            im.SetDimensions(Math.Max(1, window.Control?.Width ?? 1), Math.Max(1, window.Control?.Height ?? 1), 1);
            im.AllocateScalars(3, 3);
            output = im;
        }
    }

    /// <summary>Geometry sources that feed only the renderer stand-in: they keep their settings and give empty poly data.</summary>
    public class vtkLineSource : vtkPolyDataAlgorithm
    {
        public static vtkLineSource New() { return new vtkLineSource(); }
        public void SetPoint1(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetPoint2(double x, double y, double z) { Keep(new[] { x, y, z }); }
    }

    public class vtkSphereSource : vtkPolyDataAlgorithm
    {
        public static vtkSphereSource New() { return new vtkSphereSource(); }
        public void SetCenter(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetRadius(double r) { Keep(r); }
    }

    public class vtkPointSource : vtkPolyDataAlgorithm
    {
        public static vtkPointSource New() { return new vtkPointSource(); }
        public void SetCenter(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetRadius(double r) { Keep(r); }
    }

    public class vtkRegularPolygonSource : vtkPolyDataAlgorithm
    {
        public static vtkRegularPolygonSource New() { return new vtkRegularPolygonSource(); }
        public void SetCenter(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetNormal(double x, double y, double z) { Keep(new[] { x, y, z }); }
        public void SetRadius(double r) { Keep(r); }
        public void SetNumberOfSides(int n) { Keep(n); }
        public void GeneratePolygonOff() { Flag(); }
    }

    public class vtkTextSource : vtkPolyDataAlgorithm
    {
        public static vtkTextSource New() { return new vtkTextSource(); }
        public void SetText(string s) { Keep(s); }
        public void BackingOff() { Flag(); }
    }
}
