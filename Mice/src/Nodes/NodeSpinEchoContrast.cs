/*
 * Converts proton density, T1 and T2 maps into a spin-echo or inversion-recovery signal image,
 * chosen by Contrast. TR, TE and TI are given in milliseconds and converted to seconds before the
 * signal formulas run, so the T1 and T2 maps must be in seconds. For each time point, slices are
 * computed in parallel with Parallel.For over z, and each task writes only its own slice. TE and
 * TR are recorded in the output metadata, plus TI for inversion recovery.
 */
using Kitware.VTK;
using Mice.Types;
using Rennovia.Licensing;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    /// <summary>
    /// This nodes computes a Spin-Echo signal given the parameter maps.
    /// </summary>
    class NodeSpinEchoContrast : Node
    {
        #region Properties

        public enum SpinEchoContrastType
        {
            SpinEcho,
            InversionRecovery
        }

        private SpinEchoContrastType contrast = SpinEchoContrastType.SpinEcho;
        /// <summary>
        /// Type of contrast
        /// </summary>
        [DisplayName("Contrast")]
        [Category("Contrast settings")]
        [Browsable(true)]
        [Description("Select type of contrast.")]
        public SpinEchoContrastType Contrast
        {
            get
            {
                return contrast;
            }
            set
            {
                contrast = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Milliseconds. No setter here checks the range, so zero or negative times reach the
        /// formulas.
        /// </summary>
        private double tr = 4500;
        /// <summary>
        /// Repetition time
        /// </summary>
        [DisplayName("Repetition time [ms]")]
        [Category("Contrast settings")]
        [Browsable(true)]
        [Description("The repetition time (TR).")]
        public double TR
        {
            get
            {
                return tr;
            }
            set
            {
                tr = value;
                Invalidate();
            }
        }

        private double te = 100; //ms
        /// <summary>
        /// Echo time
        /// </summary>
        [DisplayName("Echo time [ms]")]
        [Category("Contrast settings")]
        [Browsable(true)]
        [Description("The repetition time (TE).")]
        public double TE
        {
            get
            {
                return te;
            }
            set
            {
                te = value;
                Invalidate();
            }
        }

        private double ti = 250;
        /// <summary>
        /// Inversion time
        /// </summary>
        [DisplayName("Inversion time [ms]")]
        [Category("Contrast settings")]
        [Browsable(true)]
        [Description("The repetition time (TI).")]
        public double TI
        {
            get
            {
                return ti;
            }
            set
            {
                ti = value;
                Invalidate();
            }
        }

        #endregion

        public NodeSpinEchoContrast()
        {
            this.Name = "Spin Echo Contrast";
            this.Description = "Spin Echo signal.";
            this.ToolTip = "This node converts parameter maps to spin-echo images. Both regular SE and Inversion recovery SE contrast are available.";
            this.NodeVersion = "0.1";

            this.AddInput<Types.Image4DFloat>("PD");
            this.AddInput<Types.Image4DFloat>("T1");
            this.AddInput<Types.Image4DFloat>("T2");

            this.AddOutput<Types.Image4DFloat>("Signal");

            Redraw();
        }

        /// <summary>
        /// S = PD·(1 − 2e^(−(TR−TE/2)/T1) + e^(−TR/T1))·e^(−TE/T2), with all times in seconds.
        /// Example: PD 1, T1 1, T2 0.1, TR 4.5, TE 0.1 give (1 − 0.0234 + 0.0111)·0.368 ≈ 0.363. A
        /// zero T1 or T2 produces infinity or NaN.
        /// </summary>
        private double SpinEchoContrast(double pd, double T1, double T2, double TR, double TE)
        {
            return pd * (1.0 - 2.0 * Math.Exp(-(TR - (TE / 2.0)) / T1) + Math.Exp(-TR / T1)) * Math.Exp(-TE/T2);
        }

        /// <summary>
        /// Same as the spin-echo formula, but TI replaces TR−TE/2. The result is signed: with TI
        /// 0.25 and T1 1, the bracket is 1 − 1.558 + 0.011 ≈ −0.547.
        /// </summary>
        private double InversionRecoveryContrast(double pd, double T1, double T2, double TR, double TE, double TI)
        {
            return pd * (1.0 - 2.0 * Math.Exp(-TI / T1) + Math.Exp(-TR / T1)) * Math.Exp(-TE / T2);
        }

        public override void Evaluate()
        {
            Image4DFloat T1Image = Inputs["T1"].GetValue<Image4DFloat>();
            Image4DFloat PDImage = Inputs["PD"].GetValue<Image4DFloat>();
            Image4DFloat T2Image = Inputs["T2"].GetValue<Image4DFloat>();
            // The output is cloned from PD, so it takes PD's geometry and metadata. The size check
            // below compares T1 with PD and T1 with T2.
            Image4DFloat SignalImage = PDImage.Clone("Signal");
            if (!T1Image.IsSizeCompatible4D(PDImage) || !T1Image.IsSizeCompatible4D(T2Image))
            {
                throw new Exception("All input images must be of the same size.");
            }

            // Converts milliseconds to seconds; for example 4500 ms becomes 4.5 s.
            double TR_s = this.TR / 1000;
            double TE_s = this.TE / 1000;
            double TI_s = this.TI / 1000;

            // The metadata keeps the original millisecond values.
            SignalImage.Metadata.AddAll("EchoTime", this.TE);
            SignalImage.Metadata.AddAll("RepetitionTime", this.TR);

            if (Contrast == SpinEchoContrastType.SpinEcho)
            {
                for (int t = 0; t < PDImage.SizeT; t++)
                {
                    // Break stops new slices from starting in this time point only; the outer loop
                    // still moves on to the next t.
                    Parallel.For(0, PDImage.SizeZ, (z, state) =>
                    {
                        for (int x = 0; x < PDImage.SizeX; x++)
                        {
                            for (int y = 0; y < PDImage.SizeY; y++)
                            {
                                SignalImage[x, y, z, t] = (float)SpinEchoContrast(PDImage[x, y, z, t], T1Image[x, y, z, t], T2Image[x, y, z, t], TR_s, TE_s);
                            }
                        }
                        if (this.Aborting)
                        {
                            state.Break();
                        }
                    });
                }

            }

            // Contrast has two values, so exactly one of the two branches runs.
            if (Contrast == SpinEchoContrastType.InversionRecovery)
            {
                for (int t = 0; t < PDImage.SizeT; t++)
                {
                    Parallel.For(0, PDImage.SizeZ, (z, state) =>
                    {
                        for (int x = 0; x < PDImage.SizeX; x++)
                        {
                            for (int y = 0; y < PDImage.SizeY; y++)
                            {
                                SignalImage[x, y, z, t] = (float)InversionRecoveryContrast(PDImage[x, y, z, t], T1Image[x, y, z, t], T2Image[x, y, z, t], TR_s, TE_s, TI_s);
                            }
                        }
                        if (this.Aborting)
                        {
                            state.Break();
                        }
                    });
                }
                // TI is recorded only for inversion recovery, the only formula that uses it.
                SignalImage.Metadata.AddAll("InversionTime", this.TI);
            }

            Outputs["Signal"].SetValue(SignalImage);
            this.SetAllOutputsReady();
        }
    }
}
