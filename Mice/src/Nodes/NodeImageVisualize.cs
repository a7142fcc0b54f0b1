/*
 * Sends an image of a selectable kind (float, mask, complex or vector) to the visualizer, together
 * with the display settings. Most display properties are thin wrappers over one
 * VisualizationSettings object. Port, Layer, Lock and the full-range flag live in plain fields.
 * Changing IType rebuilds the node's inputs so the "In" port takes the matching image class. When
 * full-range windowing is on, Evaluate derives the window from the data and writes it into the
 * settings object returned by Clone. It then rejects an inverted window before raising the
 * visualizer event.
 */
using System;
using System.ComponentModel;
using static Mice.Controls.Visualization.RenderItem;
using Mice.Types;
using Mice.Visualization;

namespace Mice.Nodes {
    class NodeImageVisualize : Node {

        private Image4D.ImageType iType = Image4D.ImageType.Image;//Image, Mask, Complex or Vector
        private int port = 1;
        private int layer = 1;
        private bool frWin = true;
        private bool locked = false;
        /// <summary>
        /// Backs the colormap, window, opacity, slice, frame, orientation and interpolation
        /// properties. Replacing it through VSettings changes what all of those properties read and
        /// write.
        /// </summary>
        private VisualizationSettings vSettings = new VisualizationSettings();

        #region Attributes

        [DisplayName("Image Type")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("The type of image to visualize.")]
        public Image4D.ImageType IType {
            get { return iType; }
            // iType must be stored before UpdateIOs runs, because the switch there reads the field
            // to pick the input class.
            set { iType = value; Invalidate(); UpdateIOs(); }
        }

        [DisplayName("Viewport")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the target viewport number.")]
        public int Port {
            get { return port; }
            set { port = value; Invalidate(); }
        }

        [DisplayName("Layer")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the layer in which the image or mask will be displayed. The bottom layer is layer 1.")]
        public int Layer {
            get { return layer; }
            set { layer = value; Invalidate(); }
        }

        [DisplayName("Lock Viewport")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set to TRUE if you want to lock the viewport coordinate system to other viewports.")]
        public bool Lock {
            get { return locked; }
            set { locked = value; Invalidate(); }
        }

        [DisplayName("Colormap")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the colormap of the image.")]
        public ColorMap CTF {
            get { return vSettings.ColorMap; }
            set { vSettings.ColorMap = value; Invalidate(); }
        }

        [DisplayName("Full Range Window")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("If set to TRUE, the image intensity min and max bounds will be the min and max of the image.")]
        public bool FRWin {
            get { return frWin; }
            set { frWin = value; Invalidate(); }
        }

        [DisplayName("Window Min")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the min value of the window if the full range is set to FALSE.")]
        public double WindowMin {
            get { return vSettings.WindowMin; }
            set { vSettings.WindowMin = value; Invalidate(); }
        }

        [DisplayName("Window Max")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the max value of the window if the full range is set to FALSE.")]
        public double WindowMax {
            get { return vSettings.WindowMax; }
            set { vSettings.WindowMax = value; Invalidate(); }
        }

        [DisplayName("Opacity")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the global opacity of the image. This only affects images in layers 2 and above.")]
        public double Opacity {
            get { return vSettings.Opacity; }
            set { vSettings.Opacity = value; Invalidate(); }
        }

        [DisplayName("Slice")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the slice to display. A slice of 0 means the middle slice will be selected.")]
        public int Slice {
            get { return vSettings.Slice; }
            set { vSettings.Slice = value; Invalidate(); }
        }

        [DisplayName("Frame")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the frame to display.")]
        public int Frame {
            get { return vSettings.Frame; }
            set { vSettings.Frame = value; Invalidate(); }
        }

        [DisplayName("Orientation")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the projection of the image, which can be axial (AX), sagittal (SAG), coronal (COR) or a 3D rendering (XYZ).")]
        public MiceRenderer.ViewportViewMode Orientation {
            get { return vSettings.Orientation; }
            set { vSettings.Orientation = value; Invalidate(); }
        }

        [DisplayName("Interpolation")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the image interpolation.")]
        public SliceInterpolationType Interpolation {
            get { return vSettings.Interpolation; }
            set { vSettings.Interpolation = value; Invalidate(); }
        }

        /// <summary>
        /// Hidden from the property grid. The setter swaps the whole settings object instead of
        /// editing one value.
        /// </summary>
        [DisplayName("Settings")]
        [Category("Visualization")]
        [Browsable(false)]
        [Description("A value used to perform the calculation if no secondary image is connected.")]
        public VisualizationSettings VSettings {
            get { return vSettings; }
            set { vSettings = value; Invalidate(); }
        }

        #endregion

        #region Init

        public NodeImageVisualize() {
            Name = "Visualize";
            NodeVersion = "1.0";
            // iType still holds its default Image here, so a new node starts with a float "In"
            // input.
            UpdateIOs();

            RunSingle = true;
        }

        void UpdateIOs() {
            // All existing inputs are removed first, so the node never holds two "In" ports of
            // different classes.
            RemoveAllIO();

            // Only these four types create an "In" input. AddFieldInputs runs whatever the type.
            switch(iType) {
                case Types.Image4D.ImageType.Mask:
                    AddInput<Types.Image4DBool>("In");
                    break;
                case Types.Image4D.ImageType.Image:
                    AddInput<Types.Image4DFloat>("In");
                    break;
                case Types.Image4D.ImageType.Complex:
                    AddInput<Types.Image4DComplex>("In");
                    break;
                case Types.Image4D.ImageType.Vector:
                    AddInput<Types.Image4DVector3>("In");
                    break;
            }

            AddFieldInputs();
        }

        public override void Evaluate() {

            // The input is read as the base Image4D and cast later according to iType. If the
            // connected image is not of the class that IType selects, the cast throws.
            Image4D image = Inputs["In"].GetValue<Image4D>();

            // Derived window values are written into s, not into vSettings. This keeps WindowMin
            // and WindowMax as the user set them.
            VisualizationSettings s = (VisualizationSettings)vSettings.Clone();

            if(frWin == true) {
                Image4D.ImageType imType = iType;
                switch(imType) {
                    default: break;
                    // A mask's window is fixed at 0..1 without scanning the voxels.
                    case Image4D.ImageType.Mask:
                        s.WindowMin = 0;
                        s.WindowMax = 1;
                        break;
                    case Image4D.ImageType.Image:
                        Image4DFloat im = (Image4DFloat)image;
                        s.WindowMin = im.Min();
                        s.WindowMax = im.Max();
                        break;
                    // Only the real part sets the window. For voxels 2+5i and -1+0i the window is
                    // -1..2. On an empty image, min stays at double.MaxValue and max at
                    // double.MinValue, so the inversion check below throws.
                    case Image4D.ImageType.Complex:
                        Image4DComplex im1 = (Image4DComplex)image;
                        double minVal = double.MaxValue;
                        double maxVal = double.MinValue;
                        for(int i = 0; i < im1.Count; i++) {
                            if(im1[i].Real < minVal) minVal = im1[i].Real;
                            if(im1[i].Real > maxVal) maxVal = im1[i].Real;
                        }
                        s.WindowMin = minVal;
                        s.WindowMax = maxVal;
                        break;
                    // The window spans the smallest and largest Norm() of the vectors. An empty
                    // image leaves the bounds inverted, as in the complex case.
                    case Image4D.ImageType.Vector:
                        Image4DVector3 im2 = (Image4DVector3)image;
                        double minVal1 = double.MaxValue;
                        double maxVal1 = double.MinValue;
                        for(int i = 0; i < im2.Count; i++) {
                            if(im2[i].Norm() < minVal1) minVal1 = im2[i].Norm();
                            if(im2[i].Norm() > maxVal1) maxVal1 = im2[i].Norm();
                        }
                        s.WindowMin = minVal1;
                        s.WindowMax = maxVal1;
                        break;
                }
            }

            //Window can't be inverted.
            if(s.WindowMin > s.WindowMax)
                throw new Exception("The minimum window level is higher than the maxmimum window level.");

            // The check above uses a strict comparison, so equal min and max are allowed through.
            // The event carries the image and the settings copy as a two-element array.
            InvokeNodeEvent(NodeEventArgs.NodeEventCommand.Visualizer, new object[] { image, s });

            SetAllOutputsReady();
        }

        #endregion

    }
}
