/*
 * Builds a simulated MR image and a scan-time estimate from a digital brain phantom. Evaluate
 * first checks the geometry and sequence limits, then loads per-tissue maps through
 * BrainWebReader. It computes a closed-form SE, IRSE or SPGR signal per voxel, once for the water
 * tissue group and once for the fat group. Both images are resampled onto the requested rotated
 * and offset grid, with fat displaced along the frequency-encoding axis and fold-over along the
 * phase-encoding axis. The two are combined with their chemical-shift phase, and coil- and
 * protocol-dependent noise is added. Property setters only store values and call Invalidate, so
 * all work happens in Evaluate.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;

using itk.simple;

using Extreme.Mathematics;
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.IO.Brainweb;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
    /// <summary>
    /// Node whose inputs are its properties and whose two outputs, "MR Image" and "Imaging time",
    /// are registered in the constructor and filled at the end of Evaluate.
    /// </summary>
    class NodeMRIEmulator : Node
    {
        public new enum BSubject
        {
            Subject04 = 0,
            Subject05
        }

        public new enum PhaseEncodingDirection
        {
            dirX = 0,
            dirY
        }

        public new enum CoilSelection
        {
            BodyCoil = 0,
            HeadCoil,
            IdealCoil,
            FlexCoil
        };

        public new enum FieldStrength
        {
            B1_5T = 0,
            B3T
        };

        public new enum SequenceName
        {
            SPGR = 0,
            SE,
            IRSE,
            FSE,
            IRFSE
        };

        public new enum SequenceType
        {
            dim2D = 0,
            dim3D
        };

        [DisplayName("Subject")]
        [Category("Phantom")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select dataset from which the MR images should be generated.")]
        public BSubject Subject
        {
            get { return subject; }
            set
            {
                // Any subject is accepted; Evaluate passes its enum name to BrainWebReader, so the
                // member names double as dataset identifiers.
                subject = value;
                Invalidate();
            }
        }
        private BSubject subject;

        [DisplayName("Tissue Parameters")]
        [Category("Phantom")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Edit the tissue specific parameter values used in the image generation.")]
        public DataTableString Parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Default tissue parameter table; Evaluate converts it with ToDataTable and hands the
        /// result to BrainWebReader together with the subject.
        /// </summary>
        DataTableString parameters = "VGlzc3VlO3BkO1QxO1QyO1QyKjtYO0t0cmFuczt2ZTt2cDtyMTtyMjtyMio7cTIqPEA+QWlyOzA7TmFOO05hTjtOYU47My42RS0wODswOzE7MDswOzA7NDQ7MDxAPkNTRjsxOzQuMDc7MC4zMjk7MC4wNTg7LTkuMDVFLTA2OzA7MTswOzA7NS41OzQ0OzA8QD5HcmF5IE1hdHRlcjswLjc4OzEuMTg4OzAuMDk1OzAuMDcyOy05LjA1RS0wNjswOzE7MC4wNDs0LjE7NS41OzQ0OzA8QD5XaGl0ZSBNYXR0ZXI7MC43OzAuNjU2OzAuMDc7MC4wNjc7LTkuMDVFLTA2OzA7MTswLjAyOzQuMTs1LjU7NDQ7MDxAPkZhdDsxOzAuMjg4OzAuMTY1OzAuMDU4Oy03Ljc5RS0wNjswOzE7MDswOzUuNTs0NDswPEA+TXVzY2xlczsxOzEuMDc4OzAuMDQ0OzAuMDM7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPk11c2NsZXMgU2tpbjsxOzAuNTY5OzAuMDQ0OzAuMDM7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPlNrdWxsOzAuNTswLjEzOzAuMDAwNTswLjAwMDU7LTEuMTNFLTA1OzA7MTswOzA7NS41OzQ0OzA8QD5WZXNzZWxzOzE7MS40NDE7MC4yOTswLjE1Oy05LjA1RS0wNjswOzE7MC41ODs0LjE7NS41OzcuNjI7MC41NzQ8QD5Db25uZWN0aXZlOzAuNzc7MC41OzAuMDc7MC4wNjE7LTkuMDVFLTA2OzA7MTswOzA7NS41OzQ0OzA8QD5EdXJhIE1hdGVyOzE7Mi41Njk7MC4wNDQ7MC4wNTg7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPkJvbmUgTWFycm93OzAuNzc7MC4yODg7MC4xNjU7MC4wNjE7LTkuMDVFLTA2OzAuNTU7MC4xOTswLjAyOzQuMTs1LjU7NDQ7MA==";
        /// <summary>
        /// Tissue names passed as the water group to the signal functions; that image is resampled
        /// without the fat displacement.
        /// </summary>
        private readonly string[] waterTissues = { "CSF", "Gray Matter", "White Matter", "Muscles", "Muscles Skin", "Skull", "Vessels", "Connective", "Dura Mater" };
        /// <summary>
        /// Tissue names passed as the fat group; that image is shifted along the frequency-encoding
        /// axis and phase-rotated relative to water before the two are combined.
        /// </summary>
        private readonly string[] fatTissues = { "Fat", "Bone Marrow" };

        [DisplayName("Matrix X")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Number of pixels in x-direction.")]
        public int MatrixX
        {
            get { return matrixX; }
            set
            {
                // Values outside 1..1024 are ignored without an exception, so the previous matrix
                // size stays in effect; the same rule holds for MatrixY and MatrixZ.
                if (value > 0 && value <= 1024)
                {
                    matrixX = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private int matrixX = 256;

        [DisplayName("Matrix Y")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Number of pixels in y-direction.")]
        public int MatrixY
        {
            get { return matrixY; }
            set
            {
                if (value > 0 && value <= 1024)
                {
                    matrixY = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private int matrixY = 256;

        [DisplayName("Matrix Z")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Number of pixels in z-direction.")]
        public int MatrixZ
        {
            get { return matrixZ; }
            set
            {
                if (value > 0 && value <= 1024)
                {
                    matrixZ = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private int matrixZ = 64;

        [DisplayName("Resolution X [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Resolution in x-direction, i.e. the size (in mm) of a pixel in the x-direction.")]
        public double DX
        {
            get { return dX; }
            set
            {
                // Resolutions below 0.25 mm are silently rejected; CheckContraints separately
                // limits matrix size times resolution to MaxFOV.
                if (value >= 0.25)
                {
                    dX = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double dX = 1.0;

        [DisplayName("Resolution Y [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Resolution in y-direction, i.e. the size (in mm) of a pixel in the y-direction.")]
        public double DY
        {
            get { return dY; }
            set
            {
                if (value >= 0.25)
                {
                    dY = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double dY = 1.0;

        [DisplayName("Resolution Z [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Resolution in z-direction, i.e. the size (in mm) of a pixel in the z-direction.")]
        public double DZ
        {
            get { return dZ; }
            set
            {
                if (value >= 0.25)
                {
                    dZ = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double dZ = 2.5;

        [DisplayName("Position offset RL [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Image offset in the x-direction.")]
        public double PosX
        {
            get { return posX; }
            set
            {
                // Offsets are stored unchecked here; CheckContraints rejects any component above
                // 300 mm when Evaluate runs.
                posX = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double posX = 0;

        [DisplayName("Position offset AP [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Image offset in the y-direction.")]
        public double PosY
        {
            get { return posY; }
            set
            {
                posY = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double posY = 0;

        [DisplayName("Position offset SI [mm]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Image offset in the y-direction.")]
        public double PosZ
        {
            get { return posZ; }
            set
            {
                posZ = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double posZ = 0;

        [DisplayName("Rotation axis RL")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Oblique slices can be obtained by rotating the image around an axis given in three coordinates in (RL, AP, SI) directions.")]
        public double RotX
        {
            get { return rotX; }
            set
            {
                // The three rotation components need not be unit length, because Evaluate
                // normalises the axis before building the rotation.
                rotX = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double rotX = 0;

        [DisplayName("Rotation axis AP")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Oblique slices can be obtained by rotating the image around an axis given in three coordinates in (RL, AP, SI) directions.")]
        public double RotY
        {
            get { return rotY; }
            set
            {
                rotY = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double rotY = 0;

        [DisplayName("Rotation axis SI")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("Oblique slices can be obtained by rotating the image around an axis given in three coordinates in (RL, AP, SI) directions.")]
        public double RotZ
        {
            get { return rotZ; }
            set
            {
                rotZ = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double rotZ = 1.0;

        [DisplayName("Rotation Angle [degrees]")]
        [Category("Geometry")]
        [Browsable(true)]
        [Description("The angle to rotate the image around the rotation axis. See the setting: Rotation axis RL/AP/SI.")]
        public double RotAngle
        {
            get { return rotAngle; }
            set
            {
                // Given in degrees; AliasedResample converts it to radians for the versor
                // transform.
                rotAngle = value;
                Invalidate();
                UpdateIO();
            }
        }
        private double rotAngle = 0;

        [DisplayName("Fieldstrength")]
        [Category("System")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select field strength of the scanner. *Note that this setting only affects the SNR. To change tissue parameters such as T1 and T2 use the __Tissue Parameters__ setting.*")]
        public FieldStrength B0
        {
            get { return b0; }
            set
            {
                b0 = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Value 0 is B1_5T; GetB0 maps the enum to 1.5 or 3.0 tesla, and that number scales both
        /// the SNR and the fat shift.
        /// </summary>
        private FieldStrength b0 = 0;

        [DisplayName("Imaging coil")]
        [Category("System")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select imaging coil. This will impact the SNR. The __IdealCoil__ value will produce an image with no noise.")]
        public CoilSelection Coil
        {
            get { return coil; }
            set
            {
                coil = value;
                Invalidate();
            }
        }
        /// <summary>
        /// The noise factor for each coil is looked up by enum name in coilNoiseLevel.
        /// </summary>
        private CoilSelection coil = CoilSelection.HeadCoil;

        [DisplayName("Maximum Gradient Strength [mT/m]")]
        [Category("System")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select maximum gradient strength of the scanner. Currently this setting has no effect.")]
        public double Gmax
        {
            get { return gmax; }
            set
            {
                // Non-positive values are discarded, but Invalidate is called either way. The
                // stored value caps the allowed pixel bandwidth in CheckContraints.
                if (value > 0)
                {
                    gmax = value;
                }
                Invalidate();
            }
        }
        private double gmax = 40.0;

        [DisplayName("Sequence Name")]
        [Category("Sequence")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select sequence. Currently the Fast spin echo only differs from spin echo in terms of imaging time.")]
        public SequenceName Sequence
        {
            get { return sequence; }
            set
            {
                sequence = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Chooses the signal equation, the validity check, the timing formula, the noise mode and
        /// the metadata written in Evaluate.
        /// </summary>
        private SequenceName sequence = SequenceName.SE;

        [DisplayName("Sequence Type")]
        [Category("Sequence")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select type of imaging.")]
        public SequenceType SeqType
        {
            get { return seqType; }
            set
            {
                seqType = value;
                Invalidate();
            }
        }
        /// <summary>
        /// 3D multiplies the SNR by MatrixZ and uses full DZ. 2D uses DZ minus GapZ, and the SE and
        /// IRSE checks reject 3D outright.
        /// </summary>
        private SequenceType seqType = SequenceType.dim2D;

        [DisplayName("Phase endocing direction")]
        [Category("Sequence")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select the phase encoding direction.")]
        public PhaseEncodingDirection PEDir
        {
            get { return peDir; }
            set
            {
                peDir = value;
                Invalidate();
            }
        }
        /// <summary>
        /// dirY (the default) makes y the phase-encoding axis and x the frequency-encoding axis;
        /// dirX swaps them everywhere PE and FE sizes or dims are picked.
        /// </summary>
        private PhaseEncodingDirection peDir = PhaseEncodingDirection.dirY;

        [DisplayName("Pixel bandwidth [Hz]")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("Bandwidth per pixel in Hertz.")]
        public double BWp
        {
            get { return bwp; }
            set
            {
                // Pixel bandwidth must be positive, since several timing and noise formulas divide
                // by it.
                if (value > 0)
                {
                    bwp = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double bwp = 220.0;

        [DisplayName("Number of averages")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("Number of images that are averaged.")]
        public double NSA
        {
            get { return nsa; }
            set
            {
                if (value > 0)
                {
                    nsa = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double nsa = 1;

        [DisplayName("Parallel imaging factor")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("Parallel imaging acceleration factor. Affects SNR.")]
        public double R
        {
            get { return r; }
            set
            {
                if (value > 0)
                {
                    r = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double r = 1;

        /// <summary>
        /// When set, the acquired fraction of phase-encoding lines becomes 0.625 in both the noise
        /// model and every timing formula.
        /// </summary>
        [DisplayName("Use partial fourier")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("Use partial fourier (5/8)")]
        public bool PF
        {
            get { return pf; }
            set
            {
                pf = value;
                Invalidate();
                UpdateIO();
            }
        }
        private bool pf;

        /// <summary>
        /// TR, TE and TI are kept in milliseconds; the signal and timing code divides by 1000 to
        /// get seconds.
        /// </summary>
        [DisplayName("Repetition time [ms]")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("The repetition time.")]
        public double TR
        {
            get { return tr; }
            set
            {
                if (value > 0)
                {
                    tr = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double tr = 5000.0;

        [DisplayName("Echo time [ms]")]
        [Category("Sequence")]
        [Browsable(true)]
        [Description("The echo time.")]
        public double TE
        {
            get { return te; }
            set
            {
                if (value > 0)
                {
                    te = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double te = 100.0;

        [DisplayName("Slice gap [mm]")]
        [Category("2D settings")]
        [Browsable(true)]
        [Description("Slice gap in z-direction. Will not affect the resolution or image coverage. Only SNR will be affected since the effective slice thickness is decreased.")]
        public double GapZ
        {
            get { return gapZ; }
            set
            {
                // Only positive gaps are accepted, so the field keeps its initial 0 until a
                // positive value is set; CheckContraints also requires GapZ < DZ.
                if (value > 0)
                {
                    gapZ = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double gapZ;

        [DisplayName("Inversion time [ms]")]
        [Category("Inversion recovery settings")]
        [Browsable(true)]
        [Description("The inversion time.")]
        public double TI
        {
            get { return ti; }
            set
            {
                if (value > 0)
                {
                    ti = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double ti = 250.0;

        [DisplayName("Real reconstruction")]
        [Category("Inversion recovery settings")]
        [Browsable(true)]
        [Description("Reconstruct real images")]
        public bool RealRecon
        {
            get { return realRecon; }
            set
            {
                // Only used for IRSE and IRFSE: it keeps the signed inversion-recovery signal
                // instead of taking its magnitude in AddNoise.
                realRecon = value;
                Invalidate();
                UpdateIO();
            }
        }
        private bool realRecon;

        [DisplayName("Flip angle [deg]")]
        [Category("SPGR settings")]
        [Browsable(true)]
        [Description("The exitation flip angle.")]
        public double FA
        {
            get { return fa; }
            set
            {
                // Flip angle in degrees, limited to (0, 180]; only the SPGR signal equation uses
                // it.
                if (value > 0 && value <= 180)
                {
                    fa = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private double fa = 20.0;

        /// <summary>
        /// Relative noise per coil, keyed by CoilSelection name; the constructor fills an entry for
        /// each of the four members, and AddNoise indexes it directly, so a new coil needs an entry
        /// here.
        /// </summary>
        private Dictionary<string, float> coilNoiseLevel = new Dictionary<string, float>();

        /// <summary>
        /// Fat-water chemical shift as a fraction of the field. Multiplied by gamma_p it gives the
        /// fat offset frequency in Hz per tesla.
        /// </summary>
        const float delta_FWS = 3.5e-6f;
        /// <summary>
        /// Proton gyromagnetic ratio in Hz per tesla, used for the fat shift and for the maximum
        /// bandwidth.
        /// </summary>
        const float gamma_p = 42.57748e6f;
        /// <summary>
        /// Baseline noise level, scaled by the coil factor in AddNoise.
        /// </summary>
        const float sigma_0 = 0.5f;
        /// <summary>
        /// Upper limit in mm for matrix size times resolution in each dimension, checked in
        /// CheckContraints.
        /// </summary>
        const double MaxFOV = 600; // mm

        public NodeMRIEmulator() : base()
        {
            Name = "MRI Emulator";
            Description = "Emulator for basic MRI sequences.";
            ToolTip = "A simple MRI emulator for visualization of effects of parameter settings in MRI.";
            NodeVersion = "0.1";

            References.Add("http://www.bic.mni.mcgill.ca/brainweb/");
            References.Add("C.A. Cocosco, V. Kollokian, R.K.-S. Kwan, A.C. Evans : \"BrainWeb: Online Interface to a 3D MRI Simulated Brain Database\" NeuroImage, vol.5, no.4, part 2 / 4, S425, 1997-- Proceedings of 3 - rd International Conference on Functional Mapping of the Human Brain, Copenhagen, May 1997.");
            References.Add("R.K.-S. Kwan, A.C. Evans, G.B. Pike : \"MRI simulation - based evaluation of image - processing and classification methods\" IEEE Transactions on Medical Imaging. 18(11):1085 - 97, Nov 1999.");
            References.Add("R.K.-S. Kwan, A.C. Evans, G.B. Pike : \"An Extensible MRI Simulator for Post - Processing Evaluation\" Visualization in Biomedical Computing(VBC'96). Lecture Notes in Computer Science, vol. 1131. Springer-Verlag, 1996. 135-140.");
            References.Add("D.L. Collins, A.P. Zijdenbos, V. Kollokian, J.G. Sled, N.J. Kabani, C.J. Holmes, A.C. Evans : \"Design and Construction of a Realistic Digital Brain Phantom\" IEEE Transactions on Medical Imaging, vol.17, No.3, p.463--468, June 1998.");
            References.Add("B. Aubert-Broche, D.L. Collins, A.C. Evans: \"A new improved version of the realistic digital brain phantom\" NeuroImage, in review - 2006.");
            References.Add("B. Aubert-Broche, M. Griffin, G.B. Pike, A.C. Evans and D.L. Collins: \"20 new digital brain phantoms for creation of validation image data bases\" IEEE TMI, in review - 2006");

            // Output names must match the keys used when Evaluate sets its outputs.
            AddOutput<Image4DFloat>("MR Image");
            AddOutput<string>("Imaging time");

            // Keys are built with ToString so they match the Coil.ToString() lookup in AddNoise;
            // IdealCoil gets 0, which turns off random noise.
            coilNoiseLevel.Add(CoilSelection.BodyCoil.ToString(), 1.0f);
            coilNoiseLevel.Add(CoilSelection.FlexCoil.ToString(), 0.33f);
            coilNoiseLevel.Add(CoilSelection.HeadCoil.ToString(), 1.0f / 5);
            coilNoiseLevel.Add(CoilSelection.IdealCoil.ToString(), 0.0f);

            Redraw();
        }

        void UpdateIO()
        {
        }

        /// <summary>
        /// Spin-echo signal pd·(1−exp(−TR/T1))·exp(−TE/T2) per voxel. For example, TR 5000 ms, T1
        /// 1, TE 100 ms, T2 0.1 and pd 0.8 give 0.8·0.9933·0.368 ≈ 0.29.
        /// </summary>
        private Image4DFloat SESignal(BrainWebReader phantom, StringCollection tissues)
        {
            // Evaluate queries the same reader first for water and then for fat, and each signal
            // function clears the proton density before requesting its tissue group.
            phantom.ClearProtonDensity();

            Image4DFloat pd = phantom.GetProtonDensity(tissues);
            Image4DFloat T1 = phantom.GetT1(tissues);
            Image4DFloat T2 = phantom.GetT2(tissues);

            // The output has the geometry of the proton-density map; voxels with zero pd are left
            // as CloneEmpty3D created them, and their T1/T2 are never read.
            Image4DFloat image = pd.CloneEmpty3D();

            for (int i = 0; i < image.Count; i++)
            {
                if (pd[i] != 0)
                {
                    // TR is in ms and divided by 1000, so T1 and T2 from the reader are used as
                    // seconds.
                    float E1 = (float)Math.Exp(-TR / T1[i] / 1000);
                    float E2= (float)Math.Exp(-TE / T2[i] / 1000);
                    image[i] = pd[i] * (1 - E1) * E2;
                }
            }
            return image;
        }

        /// <summary>
        /// Inversion-recovery spin echo: pd·(1−2·exp(−TI/T1)+exp(−TR/T1))·exp(−TE/T2).
        /// </summary>
        private Image4DFloat IRSESignal(BrainWebReader phantom, StringCollection tissues)
        {
            phantom.ClearProtonDensity();

            Image4DFloat pd = phantom.GetProtonDensity(tissues);
            Image4DFloat T1 = phantom.GetT1(tissues);
            Image4DFloat T2 = phantom.GetT2(tissues);

            Image4DFloat image = pd.CloneEmpty3D();

            for (int i = 0; i < image.Count; i++)
            {
                if (pd[i] != 0)
                {
                    float E1 = (float)Math.Exp(-TR / T1[i] / 1000);
                    float E2 = (float)Math.Exp(-TE / T2[i] / 1000);
                    float E3 = (float)Math.Exp(-TI / T1[i] / 1000);

                    // The bracket can be negative. With TI 250 ms, TR 5000 ms and T1 1, it is
                    // 1−1.558+0.007 ≈ −0.55, and the sign survives until AddNoise decides between
                    // real and magnitude output.
                    image[i] = pd[i] * (1 - 2 * E3 + E1) * E2;
                }
            }
            return image;
        }

        /// <summary>
        /// Spoiled gradient echo: pd·sin α·(1−E1)/(1−cos α·E1)·exp(−TE/T2*), using T2* instead of
        /// T2.
        /// </summary>
        private Image4DFloat SPGRSignal(BrainWebReader phantom, StringCollection tissues)
        {
            phantom.ClearProtonDensity();

            Image4DFloat pd = phantom.GetProtonDensity(tissues);
            Image4DFloat T1 = phantom.GetT1(tissues);
            Image4DFloat T2star = phantom.GetT2Star(tissues);

            Image4DFloat image = pd.CloneEmpty3D();

            // Sine and cosine of the flip angle are computed once outside the voxel loop.
            float S = (float)Math.Sin(FA * Math.PI / 180.0);
            float C = (float)Math.Cos(FA * Math.PI / 180.0);

            // The voxel range is split into disjoint index blocks processed in parallel; each
            // index is written by one block only, and the shared inputs are only read.
            Parallel.ForEach(Partitioner.Create(0, image.Count), (range, loopState) =>
            {
                for (int i = range.Item1; i < range.Item2; i++)
                {
                    if (pd[i] != 0)
                    {
                        float E1 = (float)Math.Exp(-TR / T1[i] / 1000);
                        float E2 = (float)Math.Exp(-TE / T2star[i] / 1000);

                        // Example: FA 20° (S 0.342, C 0.940), TR 30 ms, T1 1 give E1 0.970, so the
                        // factor S(1−E1)/(1−C·E1) ≈ 0.342·0.0296/0.0879 ≈ 0.115 before the T2*
                        // decay.
                        image[i] = pd[i] * S * (1 - E1) / (1 - C * E1) * E2;
                    }
                }
            });
            return image;
        }

        /// <summary>
        /// Converts the program's Vector3 to the SimpleITK vector type in x, y, z order; VDtoV3
        /// reads elements 0..2 back in the same order.
        /// </summary>
        private VectorDouble V3toVD(Vector3 v3)
        {
            VectorDouble vd = new VectorDouble(3);
            vd.Add(v3[0]); // x
            vd.Add(v3[1]); // y
            vd.Add(v3[2]); // z
            return vd;
        }

        private Vector3 VDtoV3(VectorDouble vd)
        {
            return new Vector3(vd[0], vd[1], vd[2]);
        }

        /// <summary>
        /// Fills a 3×3 matrix from nine values, taking flat element k+3j as row k, column j. For
        /// example, VD[1] goes to m3[1,0] and VD[3] to m3[0,1].
        /// </summary>
        private Matrix3 VDtoM3(VectorDouble VD)
        {
            Matrix3 m3 = new Matrix3();
            for (int k = 0; k < 3; k++)
            {
                for (int j = 0; j < 3; j++)
                {
                    m3[k, j] = VD[k + 3 * j];
                }
            }
            return m3;
        }

        /*
         * Resample an image with a rotation by angle around the axis through the center and a translation by offset.
         * The image is additionally resampled with shifts of the output field of view along alias_direction
         * and the results are added together, so that signal outside the field of view folds into the image.
         * For 0 degrees this becomes a simple tranlation.
         */
        private Image4DFloat AliasedResample(
            Image4DFloat image,
            Vector3 offset,
            VectorUInt32 size,
            VectorDouble spacing,
            VectorDouble axis,
            Double angle,
            int alias_direction,
            Double extrapv,
            ITKEnumHelper.ResampleInterpolatorType interpolator)
        {
            // Length in mm of the output field of view along the fold-over axis; each extra
            // resampling pass is shifted by a whole multiple of it.
            double extend_length = size[alias_direction] * spacing[alias_direction];

            // Extend the input image to encompass the output image otherwise borders don't make sense
            double max_size = 0;
            // The input is resampled in SimpleITK form, and the result is copied back into an
            // Image4DFloat at the end.
            Image simpleITK_image = image.ToItkImage();
            // Longest size in input image
            VectorUInt32 sz = simpleITK_image.GetSize();
            VectorDouble spc = simpleITK_image.GetSpacing();
            // max_size is the largest physical extent of the input over its three axes; it decides
            // how far the object can reach beyond the output FOV.
            for (int i = 0; i < 3; i++)
            {
                double tmp_size = sz[i] * spc[i];
                if (tmp_size > max_size)
                {
                    max_size = tmp_size;
                }
            }
            // Initial alignment - rotation does not affect location, so set origin eg. the 
            // base rotation is around the center of the volume
            VersorRigid3DTransform transform = new VersorRigid3DTransform(axis, angle * Math.PI / 180);
            // Continuous index of the far corner of the output grid; half of it scaled by spacing
            // gives the output centre in mm.
            Vector3 origin1 = new Vector3(size[0] - 1, size[1] - 1, size[2] - 1);
            // Centre of the input volume as a continuous index; it is converted to a physical
            // point so the rotation pivots about the input centre.
            Vector3 origin2 = new Vector3(((double)sz[0] - 1) / 2.0, ((double)sz[1] - 1) / 2.0, ((double)sz[2] - 1) / 2.0);
            Vector3 origin = VDtoV3(simpleITK_image.TransformContinuousIndexToPhysicalPoint(V3toVD(origin2)));
            VectorDouble output_origin = V3toVD(new Vector3((size[0] - 1) * spacing[0] / 2.0 + offset[0], (size[1] - 1) * spacing[1] / 2.0 + offset[1], (size[2] - 1) * spacing[2] / 2.0 + offset[2]));
            // Origin given to the returned image; it is the input centre minus the rotated centred
            // output position including the offset.
            Vector3 offsetting = origin - VDtoV3(transform.TransformPoint(output_origin));


            // Set aliasing direction and the number of extensions needed
            int N_extend = (int)((max_size / 2.0 + offset[alias_direction]) / extend_length + 0.5);
            // Negative-side count; the −0.5 with truncation toward zero rounds away from zero.
            // With max_size 200 and a 128 mm FOV it gives (int)(−1.28) = −1, so passes run for i =
            // −1, 0 and 1.
            int M_extend = (int)((-max_size / 2.0 + offset[alias_direction]) / extend_length - 0.5);
            Vector3 extension = new Vector3(0, 0, 0);

            ResampleImageFilter resampler = new ResampleImageFilter();
            itk.simple.Image ret = null;
            // Each pass samples the input at an output grid shifted by i FOVs along the fold-over
            // axis; summing these folds signal from outside the FOV back into the image.
            for (int i = M_extend; i <= N_extend; i++)
            {
                extension[alias_direction] = i * extend_length;
                resampler.SetSize(size);
                resampler.SetOutputSpacing(spacing);
                resampler.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
                // Output voxels that map outside the input get extrapv, which Evaluate passes as
                // 0, so those contribute nothing to the sum.
                resampler.SetDefaultPixelValue(extrapv);
                // The rotation matrix is used as the output direction, so the output grid axes are
                // rotated about the given axis.
                resampler.SetOutputDirection(transform.GetMatrix()); // Axis of rotation
                // Don't know why this works, but could not be figured out by standard linear algebra
                Vector3 origin_out = origin1 * VDtoV3(spacing) / 2.0 + offset - extension;
                Vector3 new_output_origin = origin - VDtoV3(transform.TransformPoint(V3toVD(origin_out)));
                // The origin is chosen so that the rotated, offset and shifted output centre maps
                // onto the input centre.
                resampler.SetOutputOrigin(V3toVD(new_output_origin));
                if (ret == null)
                {
                    ret = resampler.Execute(simpleITK_image);
                    // The first pass fixes the common origin of the accumulated image.
                    ret.SetOrigin(V3toVD(offsetting));
                }
                else
                {
                    itk.simple.Image ret2 = resampler.Execute(simpleITK_image);
                    // Later passes get the first pass's origin so both images share one physical
                    // space and are summed voxel by voxel.
                    ret2.SetOrigin(ret.GetOrigin());

                    // Add together to avoid edge effects
                    ret += ret2;
                }
            }

            // Copies the summed voxels into a fresh single-frame image with the output size,
            // spacing, origin and rotated direction.
            return Image4D.CopyVoxels(Image4DFloat.CreateEmpty("Template", (int)size[0], (int)size[1], (int)size[2], 1, spacing[0], spacing[1], spacing[2], offsetting, VDtoM3(transform.GetMatrix())), ret);
        }

        /// <summary>
        /// Maps the field-strength enum to tesla; an integer cast to an undefined enum value ends
        /// in the exception.
        /// </summary>
        private double GetB0()
        {
            double b0 = 0;
            if (B0 == FieldStrength.B1_5T)
            {
                b0 = 1.5;
            }
            else if (B0 == FieldStrength.B3T)
            {
                b0 = 3.0;
            }
            else
            {
                throw new Exception("Unknown field strength: " + B0.ToString());
            }
            return b0;
        }

        private Image4DFloat AddNoise(Image4DFloat img)
        {
            // Fraction of phase-encoding lines actually acquired: NSA/R, times 0.625 with partial
            // Fourier. With the defaults it is 1.
            double n_pe_b_st = (NSA / R) * (PF ? 0.625 : 1.00);     // Scan percentage & signal acquisition

            // Base noise for the selected coil; the indexer throws if the coil name has no entry.
            double coilNoise = sigma_0 * coilNoiseLevel[Coil.ToString()];

            // Voxel volume in mm³ scales the SNR; in 2D the slice gap is subtracted from DZ, so a
            // larger gap raises the relative noise.
            double snr_voxel = (DX * DY);
            double snr_n = 1;
            if (seqType == SequenceType.dim3D)
            {
                snr_n = snr_n * MatrixZ;
                snr_voxel = snr_voxel * DZ;
            }
            else
            {
                snr_voxel = snr_voxel * (DZ - GapZ);
            }

            // Number of phase-encoding steps: MatrixY with dirY, MatrixX with dirX, and in 3D
            // additionally times MatrixZ.
            if (PEDir == PhaseEncodingDirection.dirX)
            {
                snr_n = snr_n * MatrixX;
            }
            else
            {
                snr_n = snr_n * MatrixY;
            }

            double snr_b0 = GetB0();

            // Noise σ = 0.5·coil / (B0·voxel·√(lines·steps/BWp)). Defaults (head coil 0.2, 1.5 T,
            // voxel 2.5, 256 steps, 220 Hz) give 0.1/(1.5·2.5·1.079) ≈ 0.025.
            coilNoise = coilNoise / (snr_b0 * snr_voxel * Math.Sqrt((n_pe_b_st * snr_n / (BWp))));

            // Add noise to the MR image.
            if (coilNoise != 0)
            {
                for (int k = 0; k < img.Count; k++)
                {
                    // Real-reconstructed inversion recovery keeps the signed value; every other
                    // case takes the absolute value, giving a magnitude image.
                    if ((Sequence == SequenceName.IRSE || Sequence == SequenceName.IRFSE) && realRecon)
                        img[k] = (float)Mathematics.randn(img[k], coilNoise); // Only add noise in the real part - magnitude comes later.
                    else
                        img[k] = (float)Math.Abs(Mathematics.randn(img[k], coilNoise));
                }
            }

            else if (!((Sequence == SequenceName.IRSE || Sequence == SequenceName.IRFSE) && realRecon))
            {
                for (int k = 0; k < img.Count; k++)
                {
                    img[k] = Math.Abs(img[k]);
                }
            }

            return img;
        }

        /// <summary>
        /// Combines water and fat voxel by voxel into a new image. It relies on both inputs having
        /// the same voxel count, which holds because both come from AliasedResample with the same
        /// size.
        /// </summary>
        private Image4DFloat OutOfPhaseAdd(Image4DFloat image_w, Image4DFloat image_f, double phase_diff)
        {
            Image4DFloat image_mr = image_w.CloneEmpty3D();
            // NOTE: Should make a more accurate simulation for echo sequences
            if (Sequence == SequenceName.IRSE || Sequence == SequenceName.SE || Sequence == SequenceName.FSE || Sequence == SequenceName.IRFSE)
            {
                // Echo sequence, beta is zero.
                for (int k = 0; k < image_mr.Count; k++)
                {
                    image_mr[k] = image_w[k] + image_f[k];
                }
            }
            else
            {
                // SPGR output is the magnitude |w + f·e^{iφ}|. φ = 0 gives w+f, and φ = π gives
                // |w−f|, the usual opposed-phase cancellation at water-fat boundaries.
                float cosp = (float)Math.Cos(phase_diff);
                float sinp = (float)Math.Sin(phase_diff);
                for (int i = 0; i < image_mr.Count; i++)
                {
                    float a = image_w[i] + cosp * image_f[i];
                    float b = sinp * image_f[i];
                    image_mr[i] = (float)Math.Sqrt(a * a + b * b);
                }
            }
            return image_mr;
        }

        private int GetFESize()
        {
            if (PEDir == PhaseEncodingDirection.dirX)
            {
                return MatrixY;
            }
            return MatrixX;
        }

        private int GetPESize()
        {
            if (PEDir == PhaseEncodingDirection.dirX)
            {
                return MatrixX;
            }
            return MatrixY;
        }

        /// <summary>
        /// Minimum spin-echo TE: two fixed terms of 2 and 3 plus half of 1/bwp. With bwp 220 this
        /// is 5 + 0.00227 ≈ 5.0023.
        /// </summary>
        private double GetMinTESE()
        {
            double kSERF = 2;
            double KSpoileRF = 3;
            double TErest = 1 / (bwp) / 2;
            double minTE = (kSERF + KSpoileRF + TErest);
            return minTE;
        }

        /// <summary>
        /// Minimum gradient-echo TE: 1 plus half of 1/bwp, about 1.0023 at 220 Hz.
        /// </summary>
        private double GetMinTEGRE()
        {
            return 1 + 1 / (bwp) / 2;
        }

        /// <summary>
        /// Minimum spin-echo TR is the given TE plus half of 1/bwp.
        /// </summary>
        private double GetMinTRSE(double TE)
        {
            return TE + 1 / (bwp) / 2;
        }

        /// <summary>
        /// Gradient-echo minimum TR adds a further fixed 1.0 to TE plus half of 1/bwp. With TE 100
        /// and bwp 220 this is 101.0023.
        /// </summary>
        private double GetMinTRGRE(double TE)
        {
            double kGREDummyRF = 1.0;
            return (TE + 1 / (bwp) / 2 + kGREDummyRF);
        }

        private void CheckSE()
        {
            // Shared by SE and FSE: rejects 3D, then TE below GetMinTESE, then TR below
            // GetMinTRSE(TE), throwing on the first violation.
            if (SeqType == SequenceType.dim3D)
            {
                throw new Exception("SE can only run in 2D mode.");
            }
            double minTE = GetMinTESE();
            if (TE < minTE)
            {
                throw new Exception("TE = " + TE.ToString() + "ms is smaller than the minimum TE (" + minTE.ToString() + "ms).");
            }
            double minTR = GetMinTRSE(TE);
            if (TR < minTR)
            {
                throw new Exception("TR = " + TR.ToString() + "ms must be atleast " + minTR.ToString() + ").");
            }
        }

        private void CheckIRSE()
        {
            if (SeqType == SequenceType.dim3D)
            {
                throw new Exception("IRSE can only run in 2D mode.");
            }
            double minTE = GetMinTESE();
            if (TE < minTE)
            {
                throw new Exception("TE = " + TE.ToString() + "ms is smaller than the minimum TE (" + minTE.ToString() + "ms).");
            }
            // The TR floor is TI plus the SE minimum TR evaluated at the minimum TE. With the
            // defaults it is 250 + 5.0023 + 0.0023 ≈ 255.0045.
            double minTR = TI + GetMinTRSE(minTE);
            if (TR < minTR)
            {
                throw new Exception("TR = " + TR.ToString() + "ms must be atleast " + minTR.ToString() + "ms).");
            }
        }

        /// <summary>
        /// SPGR has no 2D/3D restriction and only checks the minimum TE and TR.
        /// </summary>
        private void CheckSPGR()
        {
            double minTE = GetMinTEGRE();
            double minTR = GetMinTRGRE(TE);

            if (TE < minTE)
            {
                throw new Exception("TE = " + TE.ToString() + "ms is smaller than the minimum TE (" + minTE.ToString() + "ms).");
            }
            if (TR < minTR)
            {
                throw new Exception("TR = " + TR.ToString() + "ms must be atleast " + minTR.ToString() + ").");
            }
        }

        /// <summary>
        /// Runs first in Evaluate, so invalid settings throw before the phantom is loaded. It
        /// checks FOV per axis, the offset, the slice gap and bandwidth, then dispatches to the
        /// sequence check.
        /// </summary>
        private void CheckContraints()
        {
            // Defaults give 256·1 = 256, 256·1 = 256 and 64·2.5 = 160 mm, all within MaxFOV.
            double fov = MatrixX * DX;
            if (fov > MaxFOV)
            {
                throw new Exception("The maximum field-of-view (" + MaxFOV.ToString() + ") has been exceeded in the first image dimension: " + fov.ToString());
            }

            fov = MatrixY * DY;
            if (fov > MaxFOV)
            {
                throw new Exception("The maximum field-of-view (" + MaxFOV.ToString() + ") has been exceeded in the second image dimension: " + fov.ToString());
            }

            fov = MatrixZ * DZ;
            if (fov > MaxFOV)
            {
                throw new Exception("The maximum field-of-view (" + MaxFOV.ToString() + ") has been exceeded in the third image dimension: " + fov.ToString());
            }

            double offset = 300.0;
            if (posX > offset || posY > offset || posZ > offset)
            {
                throw new Exception("The offset (" + offset.ToString() + ") has been exceeded in one or more dimensions.");
            }

            if (GapZ >= DZ)
            {
                throw new Exception("The slic egap must be smaller than the slice distance.");
            }

            // The largest voxel dimension sets the bandwidth ceiling. Defaults give
            // 2.5·42.57748e6·40/1e6 ≈ 4258 Hz, well above the default 220 Hz.
            double GmaxPix = Math.Max(DX, Math.Max(DY, DZ));
            double BWp_max = GmaxPix * gamma_p * Gmax / 1000000;
            if (BWp > BWp_max)
            {
                throw new Exception("The bandwidth is larger than voxelsize and maximum gradient allow (BWp = " + BWp.ToString() + "Hz > BWp_max = " + BWp_max.ToString() + "Hz).");
            }

            // Each SequenceName member has a case; FSE shares the SE check and IRFSE the IRSE
            // check.
            switch (Sequence)
            {
                case SequenceName.SE:
                    {
                        CheckSE();
                    }
                    break;
                case SequenceName.FSE:
                    {
                        CheckSE();
                    }
                    break;
                case SequenceName.IRSE:
                    {
                        CheckIRSE();
                    }
                    break;
                case SequenceName.IRFSE:
                    {
                        CheckIRSE();
                    }
                    break;
                case SequenceName.SPGR:
                    {
                        CheckSPGR();
                    }
                    break;
                default:
                    {
                        throw new Exception("Sequence settings checking is missing.");
                    }
            }
        }

        /// <summary>
        /// Formats a duration in seconds as hours, minutes, seconds and milliseconds.
        /// TimeSpan.Hours ranges 0–23 and whole days are not part of the string.
        /// </summary>
        private string Seconds2String(double ts)
        {
            TimeSpan interval = System.TimeSpan.FromSeconds(ts);
            return string.Format("{0:D2}h:{1:D2}m:{2:D2}s:{3:D3}ms",
                interval.Hours, interval.Minutes, interval.Seconds, interval.Milliseconds);

        }

        private string SPGRTime()
        {
            // The phase-encoding size is used as the line count in all five timing methods.
            int FE_n = GetPESize();
            double N_PE_block_stop = (NSA / R) * (PF ? 0.625 : 1.00);
            double Tpost = TR / 1000;
            double coilDataTime;
            if (SeqType == SequenceType.dim3D)
            {
                // 3D: one TR per phase-encoding line per partition, so the time is
                // TR·ceil(PE·MatrixZ·fraction).
                coilDataTime = Tpost * Math.Ceiling(FE_n * MatrixZ * N_PE_block_stop);
            }
            else
            {
                // 2D: slices fitting into one TR are counted from TE plus one readout of 1/BWp,
                // then clamped to 1..MatrixZ.
                double slicesInTR = Math.Floor(TR / 1000 / (TE / 1000 + 1.0 / BWp));
                slicesInTR = Math.Max(1, Math.Min(slicesInTR, MatrixZ));

                // Number of TR passes needed to cover all slices when slicesInTR are interleaved
                // in each.
                double slicesInTR_block = Math.Ceiling(MatrixZ / slicesInTR);

                coilDataTime = Tpost * Math.Ceiling(FE_n * N_PE_block_stop) * slicesInTR_block;
            }

            return Seconds2String(coilDataTime);
        }
        private string SETime()
        {
            // This method uses the phase-encoding size despite the local name FE_n. At least one
            // slice is counted per TR, so the block count stays finite.
            int FE_n = GetPESize();
            double N_PE_block_stop = (NSA / R) * (PF ? 0.625 : 1.00);
            double Tpost = TR / 1000;
            double slicesInTR = Math.Floor(TR / 1000 / (TE / 1000 + 1.0 / BWp));
            slicesInTR = Math.Max(1, Math.Min(slicesInTR, MatrixZ));

            double slicesInTR_block = Math.Ceiling(MatrixZ / slicesInTR);

            // Defaults: floor(5/0.1045) = 47 slices per TR, ceil(64/47) = 2 blocks, so 5 s·256·2 =
            // 2560 s, shown as 00h:42m:40s:000ms.
            double coilDataTime = Tpost * Math.Ceiling(FE_n * N_PE_block_stop) * slicesInTR_block;

            return Seconds2String(coilDataTime);
        }

        private string FSETime()
        {
            int FE_n = GetPESize();
            double N_PE_block_stop = (NSA / R) * (PF ? 0.625 : 1.00);
            // Echo spacing in seconds. Each echo takes one readout 1/bwp plus this spacing, and
            // echo trains hold up to 12 echoes.
            double esp_fse = 0.003; // echo spacing
            double t_step = 1 / (bwp) + esp_fse;
            double ETL_max = 12;
            double block_duration = ETL_max * t_step;
            // Echoes available per TR: whole 12-echo blocks that fit in TR, at least one. Defaults
            // give floor(5/0.0905) = 55 blocks, so 660 echoes.
            double ETL_ptn = Math.Max(1, Math.Floor((TR / 1000) / block_duration)) * ETL_max;
            double Nbl = (MatrixZ) * (Math.Ceiling((FE_n * N_PE_block_stop) / ETL_ptn));
            // Defaults: 64·ceil(256/660) = 64 blocks, so 5 s·64 = 320 s.
            double coilDataTime = TR / 1000 * Math.Ceiling(Nbl);

            return Seconds2String(coilDataTime);
        }

        private string IRFSETime()
        {
            int FE_n = GetPESize();
            double N_PE_block_stop = (NSA / R) * (PF ? 0.625 : 1.00);

            double esp_fse = 0.003; // echo spacing
            double t_step = 1 / (bwp) + esp_fse;
            // Slices per TR are limited by the larger of TI/t_step and (TR−TI)/(TI+t_step).
            // Defaults give max(33.1, 18.4) ≈ 33.1.
            double max_echoes = Math.Max(TI / 1000 / t_step, (TR / 1000 - TI / 1000) / (TI / 1000 + t_step));
            double ETL_ptn = Math.Min(MatrixZ, max_echoes);
            // Defaults: ceil(64/33.1) = 2 blocks, so 5 s·256·2 = 2560 s.
            double Nbl = Math.Ceiling(MatrixZ / ETL_ptn);
            double coilDataTime = TR / 1000 * Math.Ceiling(FE_n * N_PE_block_stop) * Nbl;

            return Seconds2String(coilDataTime);
        }

        private string IRSETime()
        {
            int FE_n = GetPESize();
            double N_PE_block_stop = (NSA / R) * (PF ? 0.625 : 1.00);

            // Like IRFSETime, but the per-slice step is TE plus one readout, about 0.1045 s with
            // the defaults.
            double esp = TE / 1000 + 1.0 / BWp;
            double max_echoes = Math.Max(TI / 1000 / esp, (TR / 1000 - TI / 1000) / (TI / 1000 + esp));
            double ETL_ptn = Math.Min(MatrixZ, max_echoes);
            double Nbl = Math.Ceiling(MatrixZ / ETL_ptn);
            // Defaults: max(2.39, 13.40) = 13.40 slices per TR, so ceil(64/13.40) = 5 blocks and 5
            // s·256·5 = 6400 s, or 01h:46m:40s.
            double coilDataTime = TR / 1000 * Math.Ceiling(FE_n * N_PE_block_stop) * Nbl;

            return Seconds2String(coilDataTime);
        }

        public override void Evaluate()
        {
            CheckContraints();
       
            // Output voxel size in mm; it also scales the fat displacement along the
            // frequency-encoding axis.
            Vector3 Delta = new Vector3(DX, DY, DZ);

            // Four progress steps: reader created, signals computed, images resampled, noise
            // added.
            SetMaxProgressSteps(4);
            // Create an image keeping track of where the tissue values are stored.
            BrainWebReader phantom = new BrainWebReader(Subject.ToString(), Parameters.ToDataTable());
            ProgressStep();
            StringCollection waterColl = new StringCollection();
            waterColl.AddRange(waterTissues);
            StringCollection fatColl = new StringCollection();
            fatColl.AddRange(fatTissues);
            Image4DFloat imageWater = null;
            Image4DFloat imageFat = null;
            string imagingTime = "";

            // Each case computes separate water and fat signal maps and the matching time string;
            // FSE and IRFSE reuse the SE and IRSE signal equations and differ only in timing.
            switch (Sequence)
            {
                case SequenceName.SE:
                    {
                        imageWater = SESignal(phantom, waterColl);
                        imageFat = SESignal(phantom, fatColl);
                        imagingTime = SETime();
                    }
                    break;
                case SequenceName.FSE:
                    {
                        imageWater = SESignal(phantom, waterColl);
                        imageFat = SESignal(phantom, fatColl);
                        imagingTime = FSETime();
                    }
                    break;
                case SequenceName.IRSE:
                    {
                        imageWater = IRSESignal(phantom, waterColl);
                        imageFat = IRSESignal(phantom, fatColl);
                        imagingTime = IRSETime();
                    }
                    break;
                case SequenceName.IRFSE:
                    {
                        imageWater = IRSESignal(phantom, waterColl);
                        imageFat = IRSESignal(phantom, fatColl);
                        imagingTime = IRFSETime();
                    }
                    break;
                case SequenceName.SPGR:
                    {
                        imageWater = SPGRSignal(phantom, waterColl);
                        imageFat = SPGRSignal(phantom, fatColl);
                        imagingTime = SPGRTime();
                    }
                    break;
                default:
                    {
                        throw new Exception("Unknown sequence name: " + Sequence.ToString());
                    }
            }
            ProgressStep();

            // Calculate the voxelshift of fat in comparison with water
            const double fat_shift = delta_FWS * gamma_p; // fat-water frequency difference in Hz per Tesla
            // The phase difference is 2π times TE (ms, hence the /1000) times fat_shift times B0. Cos and sin
            // in OutOfPhaseAdd are periodic, so only the value modulo 2π changes the image.
            double phase_diff = 2 * Math.PI * TE * fat_shift * GetB0() / 1000;

            // Fat displacement in pixels is fat offset frequency over pixel bandwidth. At 1.5 T
            // this is about 149.0·1.5/220 ≈ 1.02 pixels.
            double wf_pixel_shift = fat_shift * GetB0() / (BWp);
            int PE_dim, FE_dim;
            // With dirX the phase-encoding axis is x (dim 0) and frequency encoding runs along y;
            // otherwise the roles are reversed.
            if (PEDir == PhaseEncodingDirection.dirX)
            {
                PE_dim = 0;
                FE_dim = 1;
            }
            else
            {
                PE_dim = 1;
                FE_dim = 0;
            }
            // The pixel shift converted to mm along the frequency-encoding axis, e.g. 1.02·DX =
            // 1.02 mm with dirY and default resolution.
            double interleavedTranslationDistance = wf_pixel_shift * Delta[FE_dim];
            Vector3 TranslationVectorWater = new Vector3(PosX, PosY, PosZ);
            Vector3 TranslationVectorFat = new Vector3(PosX, PosY, PosZ);
            // Only the fat image is displaced, so water and fat separate along the
            // frequency-encoding axis by this distance.
            TranslationVectorFat[FE_dim] = TranslationVectorFat[FE_dim] + interleavedTranslationDistance;

            VectorUInt32 size = new VectorUInt32(3);
            size.Add((uint)MatrixX);
            size.Add((uint)MatrixY);
            size.Add((uint)MatrixZ);

            // Same vector as size; both names refer to the one VectorUInt32 filled above.
            VectorUInt32 Size = size;
            VectorDouble spacing = V3toVD(Delta);
            Vector3 axis = new Vector3(RotX, RotY, RotZ);
            // Normalised so the versor rotation receives a unit axis whatever lengths
            // RotX/RotY/RotZ were set to.
            axis.Normalize();

            // Resample with rotation and fold-over along the phase encoding direction
            imageWater = AliasedResample(imageWater, TranslationVectorWater, Size, spacing, V3toVD(axis), RotAngle, PE_dim, 0.0, ITKEnumHelper.ResampleInterpolatorType.Linear);
            // Fat is resampled with the same rotation and fold-over axis as water but its own
            // shifted offset, so both end up on identical output grids.
            imageFat = AliasedResample(imageFat, TranslationVectorFat, Size, spacing, V3toVD(axis), RotAngle, PE_dim, 0.0, ITKEnumHelper.ResampleInterpolatorType.Linear);
            ProgressStep();

            // Water and fat are combined after resampling, so any fold-over and chemical-shift
            // displacement is already present in each image.
            Image4DFloat image_mr = OutOfPhaseAdd(imageWater, imageFat, phase_diff);

            image_mr = AddNoise(image_mr);
            ProgressStep();

            image_mr.Name = "MRI Image";
            // Echo and repetition times are stored in ms as set on the node; sequence-specific
            // entries follow.
            image_mr.Metadata.AddAll("EchoTime", TE);
            image_mr.Metadata.AddAll("RepetitionTime", TR);
            switch (Sequence)
            {
                case SequenceName.SE:
                    {
                        image_mr.Metadata.AddAll("SequenceName", "SE");
                    }
                    break;
                case SequenceName.FSE:
                    {
                        image_mr.Metadata.AddAll("SequenceName", "FSE");
                    }
                    break;
                case SequenceName.IRSE:
                    {
                        image_mr.Metadata.AddAll("SequenceName", "IRSE");
                        image_mr.Metadata.AddAll("InversionTime", TI);
                    }
                    break;
                case SequenceName.IRFSE:
                    {
                        image_mr.Metadata.AddAll("SequenceName", "IRFSE");
                        image_mr.Metadata.AddAll("InversionTime", TI);
                    }
                    break;
                case SequenceName.SPGR:
                    {
                        image_mr.Metadata.AddAll("SequenceName", "SPGR");
                        image_mr.Metadata.AddAll("FlipAngle", FA);
                    }
                    break;
                default:
                    {
                        throw new Exception("Unknown sequence name: " + Sequence.ToString());
                    }
            }

            // Set outputs.
            Outputs["MR Image"].SetValue(image_mr);
            Outputs["Imaging time"].SetValue(imagingTime);
            SetAllOutputsReady();
        }
    }
}
