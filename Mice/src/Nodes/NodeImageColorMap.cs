/*
 * Maps every voxel of a float image through a colormap transfer function and writes the red, green
 * and blue channels into three float images shaped like the input. The colormap's range is either
 * the image's own min and max or the user's WinMin/WinMax. Clamping decides how values outside
 * that range are colored. Each channel value is then rescaled linearly into the OMin..OMax output
 * range. Every property setter calls Invalidate after storing its value.
 */
using Mice.Types;
using Mice.Visualization;
using System.ComponentModel;

namespace Mice.Nodes {
    internal class NodeImageColorMap : Node {

        #region Attributes

        ColorMap.ColorMapEnum ctf;
        [DisplayName("Colormap")]
        [Category("Colormap")]
        [Browsable(true)]
        [Description("Select the colormap of the image.")]
        public ColorMap.ColorMapEnum CTF {
            get { return ctf; }
            set { ctf = value; Invalidate(); }
        }

        bool clamp = true; //True, below range to minimum, above to max, False = black
        [DisplayName("Clamping")]
        [Category("Colormap")]
        [Browsable(true)]
        [Description("If TRUE, values below the min value will be mapped to the lowest color value, and values above the max value will be mapped to the highest color value. If FALSE, values outside the range are mapped to black.")]
        public bool Clamp {
            get { return clamp; }
            set { clamp = value; Invalidate(); }
        }

        bool frWin;
        [DisplayName("Full Range Window")]
        [Category("Window")]
        [Browsable(true)]
        [Description("If selected, the image intensity min and max bounds will be the min and max of the image.")]
        public bool FRWin {
            get { return frWin; }
            set { frWin = value; Invalidate(); }
        }

        float winMin; // Used when frWin is false
        [DisplayName("Window Min")]
        [Category("Window")]
        [Browsable(true)]
        [Description("Set the intensity min (applies only if the Full range window option is false).")]
        public float WinMin {
            get { return winMin; }
            set {
                // A value that is not strictly below winMax is ignored silently. With winMax at
                // its default 100, setting 150 leaves winMin unchanged. To move the window to
                // 200..300, set WinMax first and then WinMin.
                if(value < winMax) {
                    winMin = value;
                    Invalidate();
                }
            }
        }

        private float winMax = 100; // Used when frWin is false
        [DisplayName("Window Max")]
        [Category("Window")]
        [Browsable(true)]
        [Description("Set the intensity max (applies only if the Full range window option is false).")]
        public float WinMax {
            get { return winMax; }
            set {
                // This mirrors WinMin: the value must be strictly above winMin or it is dropped.
                // Setting 0 while winMin is 0 changes nothing.
                if(value > winMin) {
                    winMax = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// OMin has no ordering check against OMax. If OMax is below OMin, oRange in Evaluate is
        /// negative, so higher channel values give lower outputs.
        /// </summary>
        float oMin;
        [DisplayName("Output Min")]
        [Category("Output")]
        [Browsable(true)]
        [Description("Set the intensity min (applies only if the Full range window option is false).")]
        public float OMin {
            get { return oMin; }
            set {
                oMin = value;
                Invalidate();
            }
        }

        private float oMax = 255;
        [DisplayName("Output Max")]
        [Category("Output")]
        [Browsable(true)]
        [Description("Set the intensity max (applies only if the Full range window option is false).")]
        public float OMax {
            get { return oMax; }
            set {
                oMax = value;
                Invalidate();
            }
        }

        #endregion

        #region Init

        public NodeImageColorMap() {
            Name = "Colormap";
            NodeVersion = "1.0";

            ToolTip = "Exports the Image to a digital image without metadata.";

            AddInput<Types.Image4DFloat>("Image");
            AddOutput<Types.Image4DFloat>("R");
            AddOutput<Types.Image4DFloat>("G");
            AddOutput<Types.Image4DFloat>("B");

            // Both values are assigned through their properties, so Invalidate runs during
            // construction. Full-range windowing is on for a new node.
            CTF = ColorMap.ColorMapEnum.Jet;
            FRWin = true;

            Redraw();
        }

        #endregion

        #region Execute

        public override void Evaluate() {

            // Get the inputs
            Image4DFloat m = Inputs["Image"].GetValue<Image4DFloat>();
            // The transfer function spans either the image's min..max or the fixed window, chosen
            // by frWin.
            ColorMap cm = ColorMap.GetMap(CTF);
            Kitware.VTK.vtkColorTransferFunction ctf;
            if(frWin == true) {
                ctf = cm.GetFunction(m.Min(), m.Max());
            } else {
                ctf = cm.GetFunction(winMin, winMax);
            }
            // This must run before the voxel loop so that every GetColor call sees the chosen
            // clamping mode.
            if(clamp == true) {
                ctf.ClampingOn();
            } else {
                ctf.ClampingOff();
            }

            // The output
            var outputImageR = m.CloneEmpty();
            var outputImageG = m.CloneEmpty();
            var outputImageB = m.CloneEmpty();

            // One progress step is set for each voxel, matching the single ProgressStep call per
            // loop pass.
            SetMaxProgressSteps(m.Count);

            // Each RGB component from GetColor is scaled by oRange and shifted by OMin. With the
            // defaults 0 and 255, a component of 0.5 becomes 0.5 * 255 + 0 = 127.5.
            double oRange = OMax - OMin;
            for(int i = 0; i < m.Count; i++) {
                double[] ctfPx = ctf.GetColor(m[i]);
                outputImageR[i] = (float)(ctfPx[0] * oRange + OMin);
                outputImageG[i] = (float)(ctfPx[1] * oRange + OMin);
                outputImageB[i] = (float)(ctfPx[2] * oRange + OMin);
                ProgressStep();
            }

            Outputs["R"].SetValue(outputImageR);
            Outputs["G"].SetValue(outputImageG);
            Outputs["B"].SetValue(outputImageB);

            SetAllOutputsReady();
        }

        #endregion

    }
}
