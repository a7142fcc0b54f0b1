/*
 * Displays a color image built from three float images. These can arrive as separate R, G and B
 * inputs, as the first three frames of one image, or as the three components of a vector image.
 * The input mode decides which ports exist, and changing IM rebuilds them. All window, slice,
 * frame, orientation and interpolation properties read and write vSettingsR only. Evaluate raises
 * the visualizer event with the three channel images and no settings object.
 */
using System;
using System.ComponentModel;
using static Mice.Controls.Visualization.RenderItem;
using Mice.Types;
using Mice.Visualization;

namespace Mice.Nodes {
    class NodeImageVisualizeRGB : Node {

        /// <summary>
        /// RGB uses three float inputs, Frames uses frames 0 to 2 of one float image, and
        /// VectorField uses components 0 to 2 of a vector image.
        /// </summary>
        public enum RGBInputMode { RGB, Frames, VectorField };
        RGBInputMode im = RGBInputMode.RGB;

        private int port = 1;
        private int layer = 1;
        private bool locked = false;

        /// <summary>
        /// Only vSettingsR is wired to the properties below. vSettingsG and vSettingsB are not read
        /// or written anywhere in this class.
        /// </summary>
        public VisualizationSettings vSettingsR = new VisualizationSettings();
        public VisualizationSettings vSettingsG = new VisualizationSettings();
        public VisualizationSettings vSettingsB = new VisualizationSettings();

        #region Attributes

        [DisplayName("Input Type")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the input format of the RGB data.")]
        public RGBInputMode IM {
            get { return im; }
            set { im = value; UpdateIO(); Invalidate(); }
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

        [DisplayName("Window Min")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the min value.")]
        public double WindowMin {
            get { return vSettingsR.WindowMin; }
            set { vSettingsR.WindowMin = value; Invalidate(); }
        }

        [DisplayName("Window Max")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the max value.")]
        public double WindowMax {
            get { return vSettingsR.WindowMax; }
            set { vSettingsR.WindowMax = value; Invalidate(); }
        }

        [DisplayName("Slice")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the slice to display. A slice of 0 means the middle slice will be selected.")]
        public int Slice {
            get { return vSettingsR.Slice; }
            set { vSettingsR.Slice = value; Invalidate(); }
        }

        [DisplayName("Frame")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the frame to display.")]
        public int Frame {
            get { return vSettingsR.Frame; }
            set { vSettingsR.Frame = value; Invalidate(); }
        }

        [DisplayName("Orientation")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Select the projection of the image, which can be axial (AX), sagittal (SAG), coronal (COR) or a 3D rendering (XYZ).")]
        public MiceRenderer.ViewportViewMode Orientation {
            get { return vSettingsR.Orientation; }
            set { vSettingsR.Orientation = value; Invalidate(); }
        }

        [DisplayName("Interpolation")]
        [Category("Visualization")]
        [Browsable(true)]
        [Description("Set the image interpolation.")]
        public SliceInterpolationType Interpolation {
            get { return vSettingsR.Interpolation; }
            set { vSettingsR.Interpolation = value; Invalidate(); }
        }

        #endregion

        #region Init

        public NodeImageVisualizeRGB() {
            Name = "Visualize RGB";
            NodeVersion = "1.0";
            // The value goes into vSettingsR through the property setter, so the default window
            // ends at 255.
            WindowMax = 255;
            UpdateIO();

            RunSingle = true;
        }

        void UpdateIO() {
            RemoveAllIO();

            // Frames and VectorField both name their single input "Image" but with different
            // classes. Evaluate must read it with the class that matches im.
            if(im == RGBInputMode.RGB) {
                AddInput<Types.Image4DFloat>("R");
                AddInput<Types.Image4DFloat>("G");
                AddInput<Types.Image4DFloat>("B");
            } else if(im == RGBInputMode.Frames) {
                AddInput<Types.Image4DFloat>("Image");
            }  else if(im == RGBInputMode.VectorField) {
                AddInput<Types.Image4DVector3>("Image");
            }

            AddFieldInputs();
        }

        public override void Evaluate() {

            if(im == RGBInputMode.RGB) {
                // Each channel is passed as the result of Clone on its input, in R, G, B order.
                InvokeNodeEvent(NodeEventArgs.NodeEventCommand.Visualizer,
                    Inputs["R"].GetValue<Image4DFloat>().Clone(),
                    Inputs["G"].GetValue<Image4DFloat>().Clone(),
                    Inputs["B"].GetValue<Image4DFloat>().Clone());
            }else if(im == RGBInputMode.Frames) {
                Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();
                // At least three frames are required. Any frames past index 2 are ignored, so with
                // SizeT of 4 only frames 0, 1 and 2 are shown.
                if(image.SizeT < 3)
                    throw new Exception("Error: 3 frames are needed to represent an RGB image.");
                InvokeNodeEvent(NodeEventArgs.NodeEventCommand.Visualizer,
                    image.Clone3D(0), image.Clone3D(1), image.Clone3D(2));
            } else if(im == RGBInputMode.VectorField) {
                Image4DVector3 image = Inputs["Image"].GetValue<Image4DVector3>();
                // Each channel image is indexed with the same i as the vector image, so it must
                // hold as many voxels as the input.
                var imageR = Image4DFloat.CloneEmpty(image);
                var imageG = Image4DFloat.CloneEmpty(image);
                var imageB = Image4DFloat.CloneEmpty(image);
                
                for(int i = 0; i < image.Count; i++) {
                    // Component 0 goes to red, 1 to green and 2 to blue, each narrowed from its
                    // stored type to float.
                    imageR[i] = (float)image[i][0];
                    imageG[i] = (float)image[i][1];
                    imageB[i] = (float)image[i][2];
                }
                InvokeNodeEvent(NodeEventArgs.NodeEventCommand.Visualizer,
                   imageR, imageG, imageB);
            }

            // Outputs are marked ready after the event, whichever of the three modes ran.
            SetAllOutputsReady();
        }

        #endregion

    }
}
