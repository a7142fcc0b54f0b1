/*
 * Converts a dynamic series to contrast agent concentration for every voxel and frame, comparing
 * each dynamic signal with a baseline signal and a pre-contrast T1 map. Evaluate reads
 * model-specific timing from the baseline's metadata: flip angle and repetition time for SPGR,
 * inversion time for saturation recovery. It then checks sizes and, in a parallel loop over one
 * volume's voxels, calls CalculateQIBA or CalculateSR for each frame. NaN results become UnNum,
 * and voxels that are masked out or have non-positive T1 or baseline are never written. Relaxivity
 * is given per second and divided by 1000 because T1 and the sequence times are treated as
 * milliseconds.
 */
using System;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeCAQuantifier : Node
    {
        public enum Model { SPGR, SaturationRecovery }
        /// <summary>
        /// Defaults to SPGR, the enum's first member.
        /// </summary>
        Model caModel;
        double R1;
        /// <summary>
        /// Stays 0 until UnNum is set.
        /// </summary>
        float unNum;

        [DisplayName("Model")]
        [Category("CA Quantifier")]
        [Browsable(true)]
        [Description("Signal model.")]
        public Model CAModel
        {
            get { return caModel; }
            set
            {
                caModel = value;
                Invalidate();
            }
        }

        [DisplayName("R1 (mM¯¹s¯¹)")]
        [Category("CA Quantifier")]
        [Browsable(true)]
        [Description("T1 relaxivity of the CA.")]
        public double r1
        {
            get { return R1; }
            set
            {
                R1 = value;
                Invalidate();
            }
        }

        [DisplayName("Set Undefined Numbers To")]
        [Category("CA Quantifier")]
        [Browsable(true)]
        [Description("Undefined values(failed fits) are set to this value.")]
        public float UnNum
        {
            get { return unNum; }
            set
            {
                unNum = value;
                Invalidate();
            }
        }

        public NodeCAQuantifier() : base()
        {
            Name = "CA Quantifier";
            NodeVersion = "0.1";
            
            AddInput<Image4DFloat>("T1");
            AddInput<Image4DFloat>("Baseline");
            AddInput<Image4DFloat>("Dynamic Series");
            AddInputOptional<Image4DBool>("Mask");
            ToolTip = "Calculates contrast agent (CA) concentration map based on a T1 map [ms] a baseline signal (signal at zero Ca concentration) and dynamic data acquired during which CA is present in the imaged region. All images must correspond to the same region and Baseline and Dynamic Series must have the same settings. An optional mask can also be provided to limit the calculations to a region." +
                "<br><br>" +
                "The following signal models are supported:<br><br>" +
                "<b>Spoiled gradient echo</b><br>" +
                "CA concentration is found from the ratio of the dynamic signal and the baseline signal by inverting the spoiled gradient echo equation(ignoring T2*-effects)." +
                "<br><br>" +
                "<b>Saturation Recovery</b><br>" +
                "CA concentration is found by using the signal equation S=S0(1-exp(-TI/T1)) and a ratio between baseline (S0) and dynamic signal (S). In the signal equation T1 is related to the contrast concentration (C) through 1/T1 = 1/T10 + r1*C. In these two equations TI is the saturation delay (referred to as inversion time in the DICOM data) and T10 is the T1 without contrast agent." +
                "<br><br>" +
                "Outputs a CA concentration map[mM].";
            AddOutput<Image4DFloat>("CA");


            References.Add("M. C. Schabel and D. L. Parker, “Uncertainty and bias in contrast concentration measurements using spoiled gradient echo pulse sequences,” Phys. Med. Biol., vol. 53, no. 9, pp. 2345–2373, May 2008");
            References.Add("Blüml Msc, Stefan & R. Schad, Lothar & Stepanow, Boris & J. Lorenz, Walter. (1993). Spin-lattice relaxation time measurment by means of a TurboFLASH technique. Magnetic Resonance in Medicine. 30. 289 - 295. 10.1002/mrm.1910300304.");


            // Default relaxivity of 4.3 mM⁻¹s⁻¹, used until the r1 property is changed.
            R1 = 4.3;
        }

        public override void Evaluate()
        {
            Image4DBool mask = new Image4DBool();
            Image4DFloat t1Image = Inputs["T1"].GetValue<Image4DFloat>();
            Image4DFloat baselineImage = Inputs["Baseline"].GetValue<Image4DFloat>();
            Image4DFloat dynamicImage = Inputs["Dynamic Series"].GetValue<Image4DFloat>();

            double TI = 0;
            double FA = 0;
            double RT = 0;

            if (caModel == Model.SPGR)
            {
                if (baselineImage.Metadata.Contains("FlipAngle"))
                    FA = baselineImage.Metadata.GetValue<double>("FlipAngle");
                else
                    throw new Exception("Requested model SPGR but baseline contains no flip angle.");

                if (baselineImage.Metadata.Contains("RepetitionTime"))
                    RT = baselineImage.Metadata.GetValue<double>("RepetitionTime");
                else
                    throw new Exception("Requested model SPGR but baseline contains no repetition time.");

                if (baselineImage.Metadata.Contains("EchoTime"))
                {
                    double tmp = baselineImage.Metadata.GetValue<double>("EchoTime");
                }
                else
                    throw new Exception("Requested model SPGR but baseline contains no echo time.");

                // RepetitionTime divides the log term in CalculateQIBA, so zero or negative values
                // are rejected before any voxel is processed.
                if (RT <= 0)
                    throw new Exception("Invalid repetition time: " + RT.ToString());
            }

            // Saturation recovery needs only the inversion time, which is read from the baseline
            // image's metadata.
            if (caModel == Model.SaturationRecovery)
            {
                if (baselineImage.Metadata.Contains("InversionTime"))
                    TI = baselineImage.Metadata.GetValue<double>("InversionTime");
                else
                    throw new Exception("Requested model SR but dynamic data contains no inversion time.");
            }

            // Only 3D extents are compared; the dynamic series may have any number of frames,
            // while T1 and Baseline are indexed as single volumes.
            if (!t1Image.IsSizeCompatible3D(dynamicImage))
                throw new Exception("T1 and Dynamic series not the same size.");

            if (!t1Image.IsSizeCompatible3D(baselineImage))
                throw new Exception("T1 and Baseline series not the same size.");

            //Optional inputs and outputs
            bool useMask = Inputs["Mask"].HasConnectedNodes();
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!mask.IsSizeCompatible3D(t1Image))
                    throw new Exception("Mask size not compatible with image data.");
            }

            // Unlike CloneEmpty3D, this keeps all of the dynamic frames, so concentration for
            // frame j of voxel i lands at frameIndex[j] + i.
            Image4DFloat resultCA = dynamicImage.CloneEmpty("CA");
            SetMaxProgressSteps(resultCA.Count);

            int[] frameIndex = dynamicImage.GetStartIndexAllFrames();
            if (caModel == Model.SPGR)
            {
                // i covers one volume's voxels, and the inner loop visits every frame of that
                // voxel; no two iterations write the same element.
                System.Threading.Tasks.Parallel.For(0, t1Image.CountVolume, (i, state) =>
                {
                    ProgressStep();

                    if (!useMask || mask[i])
                        if (t1Image[i] > 0 && baselineImage[i] > 0)
                            for (int j = 0; j < dynamicImage.SizeT; j++)
                            {
                                double tmpCA = CalculateQIBA(baselineImage[i], dynamicImage[frameIndex[j] + i], t1Image[i], R1, FA, RT);
                                // Only NaN is replaced, for example from the logarithm of a
                                // negative number; an infinity from a logarithm of zero is written
                                // as it is.
                                if (!double.IsNaN(tmpCA))
                                    resultCA[frameIndex[j] + i] = (float)tmpCA;
                                else
                                    resultCA[frameIndex[j] + i] = unNum;
                            }

                    if (Aborting)
                        state.Break();
                });
            }
            else if(caModel == Model.SaturationRecovery)
            {
                System.Threading.Tasks.Parallel.For(0, t1Image.CountVolume, (i, state) =>
                {
                    ProgressStep();

                    if (!useMask || mask[i])
                        if (t1Image[i] > 0 && baselineImage[i] > 0)
                            for (int j = 0; j < dynamicImage.SizeT; j++)
                            {
                                double tmpCA = CalculateSR(baselineImage[i], dynamicImage[frameIndex[j] + i], t1Image[i], R1, TI);
                                if (!double.IsNaN(tmpCA))
                                    resultCA[frameIndex[j] + i] = (float)tmpCA;
                                else
                                    resultCA[frameIndex[j] + i] = unNum;
                            }

                    if (Aborting)
                        state.Break();
                });
            }

            Outputs["CA"].SetValue(resultCA);

            SetAllOutputsReady();
        }

        /// <summary>
        /// Inverts the spoiled gradient echo equation: r rescales Signal/Baseline so that it equals
        /// (1−E1)/(1−cosα·E1) for the post-contrast E1. Solving gives E1 = (1−r)/(1−r·cosα), R1 =
        /// −ln(E1)/TR and C = (R1 − 1/T1)/r1. When Signal equals Baseline, r reproduces the
        /// pre-contrast value, E1 = E and C = 0.
        /// </summary>
        static double CalculateQIBA(float Baseline, float Signal, double T1, double R1, double FlipAngle, double RepTime)
        {
            // Relaxivity per second becomes per millisecond, matching T1 and RepTime in ms, so the
            // concentration comes out in mM.
            double r1 = R1 / 1000.0;
            double E = Math.Exp(-RepTime / T1);
            double cosAlpha = Math.Cos(FlipAngle / 180.0 * Math.PI);
            double r = (1 - E) / (1 - cosAlpha * E) * Signal / Baseline;
            double concentration = (-1 / RepTime * Math.Log((1 - r) / (1 - cosAlpha * r)) - 1 / T1) / r1;


            return concentration;
        }
        /// <summary>
        /// Baseline is the zero-concentration signal, so tmp = (1−exp(−TI/T1))·Signal/Baseline
        /// equals 1−exp(−TI/T1post). Then −ln(1−tmp)/TI = 1/T1post, and C = (1/T1post − 1/T1)/r1.
        /// With Signal equal to Baseline, tmp gives back T1 and C = 0; a tmp of 1 or more gives an
        /// infinite or NaN result.
        /// </summary>
        static double CalculateSR(float Baseline, float Signal, double T1, double R1, double TI)
        {
            double r1 = R1 / 1000.0;
            double tmp = (1 - Math.Exp(-TI / T1)) * Signal / Baseline;
            return 1 / (r1 * TI) * (-Math.Log(1 - (tmp))) - 1 / (T1 * r1);
        }
    }
}
