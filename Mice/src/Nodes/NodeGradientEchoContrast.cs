/*
 * Turns per-voxel proton density, T1 and T2* maps into a simulated spoiled gradient-echo signal
 * image. It uses the node's TR, TE and flip angle settings. Each property setter stores the new
 * value and calls Invalidate, so changing a setting marks the node for re-evaluation. Evaluate
 * reads the three inputs and checks that they share one 4D size. It then converts the settings to
 * seconds and radians, fills a copy of the PD image voxel by voxel through GradientEchoContrast,
 * and publishes the result on the Signal output before flagging the outputs ready.
 */
using System;
using System.Drawing;
using System.Numerics;
using System.Threading.Tasks;

using Mice.Types;
using Newtonsoft.Json;

namespace Mice.Nodes
{
    internal class NodeGradientEchoContrast : Node
    {
        public enum GradientEchoContrastType
        {
            SpoiledGradientEcho
        }

        GradientEchoContrastType contrast = GradientEchoContrastType.SpoiledGradientEcho;

        [System.ComponentModel.DisplayName("Contrast")]
        [System.ComponentModel.Category("Contrast settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Select type of contrast.")]
        public GradientEchoContrastType Contrast
        {
            get { return contrast; }
            set { contrast = value; Invalidate(); }
        }

        double tr = 5;
        [System.ComponentModel.DisplayName("Repetition time [ms]")]
        [System.ComponentModel.Category("Contrast settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The repetition time (TR).")]
        public double TR
        {
            get { return tr; }
            set { tr = value; Invalidate(); }
        }

        double te = 2;
        [System.ComponentModel.DisplayName("Echo time [ms]")]
        [System.ComponentModel.Category("Contrast settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The echo time (TR).")]
        public double TE
        {
            get { return te; }
            set { te = value; Invalidate(); }
        }

        double fa = 10;
        [System.ComponentModel.DisplayName("Flip angle [deg]")]
        [System.ComponentModel.Category("Contrast settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Flip angle (FA)")]
        public double FA
        {
            get { return fa; }
            set { fa = value; Invalidate(); }
        }
        double ti = 250;
        [System.ComponentModel.DisplayName("Inversion time [ms]")]
        [System.ComponentModel.Category("Contrast settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Inversion/saturation time (TI)")]
        public double TI
        {
            get { return ti; }
            set { ti = value; Invalidate(); }
        }

        public NodeGradientEchoContrast() : base()
        {
            Name = "Gradient Echo Contrast";
            Description = "Spoiled Gradient Echo signal.";
            ToolTip = "This node converts parameter maps to spoiled gradient-echo images. Regular as well as inversion and saturation prepared versions are avialable.";

            NodeVersion = "0.1";
            NodeType = NodeTypes.Normal;

            FillColor = Color.FromArgb(78, 94, 53);

            AddInput<Image4DFloat>("PD");
            AddInput<Image4DFloat>("T1");
            AddInput<Image4DFloat>("T2*");

            AddOutput<Image4DFloat>("Signal");

            Redraw();
        }

        /// <summary>
        /// Computes the steady-state spoiled signal S = PD·sin(FA)·(1−A)/(1−A·cos FA)·B, with A =
        /// exp(−TR/T1) and B = exp(−TE/T2*). FA is in radians and TR, TE are in seconds, so the
        /// maps enter as ratios in seconds too. Example with PD 1, T1 1 s, T2* 0.05 s, TR 0.005 s,
        /// TE 0.002 s and FA 0.1745 rad: A ≈ 0.99501 and B ≈ 0.96079, giving
        /// 0.17365·0.004988/0.02010·0.96079 ≈ 0.041. A T1 of 0 makes A = exp(−∞) = 0, so S reduces
        /// to PD·sin(FA)·B, and a T2* of 0 makes B = 0.
        /// </summary>
        double GradientEchoContrast(double pd, double T1, double T2s, double TR, double TE, double FA)
        {
            var A = Math.Exp(-TR / T1);
            var B = Math.Exp(-TE / T2s);
            var C = pd * Math.Sin(FA) * (1 - A) / (1 - A * Math.Cos(FA)) * B;

            return C;
        }

        double InversionRecoveryContrast(double pd, double T1, double T2s, double TR, double TE, double FA, double TI)
        {

            throw new Exception("Not implemented.");
        }

        double SaturationRecoveryContrast(double pd, double T1, double T2s, double TR, double TE, double FA, double TI)
        {
            throw new Exception("Not implemented.");
        }

        public override void Evaluate()
        {
            var T1Image = Inputs["T1"].GetValue<Image4DFloat>();
            var PDImage = Inputs["PD"].GetValue<Image4DFloat>();
            var T2StarImage = Inputs["T2*"].GetValue<Image4DFloat>();
            // The output starts as a copy of the PD image named Signal, so it inherits PD's
            // dimensions and metadata before each voxel is overwritten.
            var SignalImage = PDImage.Clone("Signal");

            // PD and T2* are each compared against T1; mismatched sizes stop evaluation before any
            // voxel is written.
            if (!T1Image.IsSizeCompatible4D(PDImage) || !T1Image.IsSizeCompatible4D(T2StarImage))
            {
                throw new Exception("All input images must be of the same size.");
            }

            // Settings are entered in milliseconds and degrees; for example, the default 10°
            // becomes 10/180·π ≈ 0.1745 rad.
            var TR_s = TR / 1000;
            var TE_s = TE / 1000;
            var FA_rad = FA / 180 * Math.PI;

            // Metadata keeps the values in the user-facing units, milliseconds and degrees, not
            // the converted ones.
            SignalImage.Metadata.AddAll("EchoTime", TE);
            SignalImage.Metadata.AddAll("RepetitionTime", TR);
            SignalImage.Metadata.AddAll("FlipAngle", FA);

            if (Contrast == GradientEchoContrastType.SpoiledGradientEcho)
            {
                for (int t = 0; t < PDImage.SizeT; t++)
                {
                    // Slices along z are processed in parallel; each iteration writes only voxels
                    // of its own z, so SignalImage needs no locking.
                    Parallel.For(0, PDImage.SizeZ, (z, state) =>
                    {
                        for (int x = 0; x < PDImage.SizeX; x++)
                        {
                            for (int y = 0; y < PDImage.SizeY; y++)
                            {
                                SignalImage[x, y, z, t] = (float)GradientEchoContrast(PDImage[x, y, z, t], T1Image[x, y, z, t],
                                    T2StarImage[x, y, z, t], TR_s, TE_s, FA_rad);
                            }
                        }

                        // Checked once per finished slice; Break stops further z slices of this
                        // time point from starting.
                        if (Aborting)
                            state.Break();
                    });
                }
            }

            

            // The output is set only after every time point has been filled, then marked ready for
            // downstream nodes.
            Outputs["Signal"].SetValue(SignalImage);
            SetAllOutputsReady();
        }
    }
}
