/*
 * Builds MR parameter maps and tissue fraction maps from BrainWeb phantom volumes for a node
 * pipeline. Property setters invalidate the node, and most of them also rebuild the output list
 * through UpdateIO, so only the maps that are ticked become outputs. Evaluate calls ReadPhantom,
 * which decompresses one raw volume per tissue through ReadRaw and, when EditFOV is set, resamples
 * each volume through ResampleImage onto the user geometry. The chosen source tissues are then
 * combined with per-tissue values looked up in the Parameters table. The PD map is computed first,
 * and the T1, T2, T2*, Ktrans, ve and vp maps are weighted by it. Results are stored in the
 * outputs whose names match the map keys.
 */
using System;
using Mice.Types;
using System.IO;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;
using System.ComponentModel;
using itk.simple;
using Mice.LinearAlgebra;
using Mice.Utility.ITK;
using System.IO.Compression;
using Mice.Utility.Dicom;

namespace Mice.Nodes
{
	/// <summary>
	/// Output names created in UpdateIO are used three ways: as dictionary keys in Evaluate and
	/// ReadPhantom, as row names in the first column of the parameter table, and as its column
	/// names. All three spellings must stay identical for a map to be found.
	/// </summary>
	class NodePhantomBrainwebMR : Node
	{
        /// <summary>
        /// The member name is used verbatim. Its ToString picks the folder under External\Brainweb,
        /// and the lower-cased form gives the file prefix, so Subject04 leads to files such as
        /// subject04_csf_v.rawb.gz. It is also written as PatientID in the metadata.
        /// </summary>
        public enum BSubject { Subject04, Subject05 }
        [DisplayName("Subject"), Category("Phantom"), Browsable(true), ReadOnly(false),
        Description("Select dataset from which the maps or masks should be generated.")]
        public BSubject Subject
        {
            get { return subject; }
            set { subject = value; Invalidate(); }
        }
        BSubject subject;

        [DisplayName("Tissue Parameters"), Category("Phantom"), Browsable(true), ReadOnly(false),
        Description("Edit the tissue specific parameter values used in the image generation.")]
        public DataTableString Parameters
        {
            get { return parameters; }
            set { parameters = value; Invalidate(); }
        }
        /// <summary>
        /// The default table is held as an encoded string and turned into a DataTable by
        /// ToDataTable every time a Calculate method runs. GetValue matches rows by the text in the
        /// first column against tissue keys such as Gray Matter. It reads columns named after the
        /// outputs (PD, T1, T2, T2*, X, Ktrans, ve, vp), so any edited table must keep those exact
        /// row and column names.
        /// </summary>
        DataTableString parameters = "VGlzc3VlO3BkO1QxO1QyO1QyKjtYO0t0cmFuczt2ZTt2cDtyMTtyMjtyMio7cTIqPEA+QWlyOzA7TmFOO05hTjtOYU47My42RS0wODswOzE7MDswOzA7NDQ7MDxAPkNTRjsxOzQuMDc7MC4zMjk7MC4wNTg7LTkuMDVFLTA2OzA7MTswOzA7NS41OzQ0OzA8QD5HcmF5IE1hdHRlcjswLjc4OzEuMTg4OzAuMDk1OzAuMDcyOy05LjA1RS0wNjswOzE7MC4wNDs0LjE7NS41OzQ0OzA8QD5XaGl0ZSBNYXR0ZXI7MC43OzAuNjU2OzAuMDc7MC4wNjc7LTkuMDVFLTA2OzA7MTswLjAyOzQuMTs1LjU7NDQ7MDxAPkZhdDsxOzAuMjg4OzAuMTY1OzAuMDU4Oy03Ljc5RS0wNjswOzE7MDswOzUuNTs0NDswPEA+TXVzY2xlczsxOzEuMDc4OzAuMDQ0OzAuMDM7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPk11c2NsZXMgU2tpbjsxOzAuNTY5OzAuMDQ0OzAuMDM7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPlNrdWxsOzAuNTswLjEzOzAuMDAwNTswLjAwMDU7LTEuMTNFLTA1OzA7MTswOzA7NS41OzQ0OzA8QD5WZXNzZWxzOzE7MS40NDE7MC4yOTswLjE1Oy05LjA1RS0wNjswOzE7MC41ODs0LjE7NS41OzcuNjI7MC41NzQ8QD5Db25uZWN0aXZlOzAuNzc7MC41OzAuMDc7MC4wNjE7LTkuMDVFLTA2OzA7MTswOzA7NS41OzQ0OzA8QD5EdXJhIE1hdGVyOzE7Mi41Njk7MC4wNDQ7MC4wNTg7LTkuMDVFLTA2OzAuMTM7MC4xMTswLjAyOzQuMTs1LjU7NDQ7MDxAPkJvbmUgTWFycm93OzAuNzc7MC4yODg7MC4xNjU7MC4wNjE7LTkuMDVFLTA2OzAuNTU7MC4xOTswLjAyOzQuMTs1LjU7NDQ7MA==";

        /// <summary>
        /// Each Use flag decides whether that tissue's fraction volume enters newDict in Evaluate,
        /// and so whether it contributes to every parameter map. The tissue outputs further down
        /// are passed straight from the phantom dictionary and do not depend on these flags.
        /// </summary>
        [DisplayName("CSF"), Category("Source Tissues"), Browsable(true),
        Description("Use CSF tissue for parameter maps generation.")]
        public bool UseCSF
        {
            get { return useCSF; }
            set { useCSF = value; Invalidate(); UpdateIO(); }
        }
        bool useCSF = true;

        [DisplayName("Skull"), Category("Source Tissues"), Browsable(true),
        Description("Use skull tissue for parameter maps generation.")]
        public bool UseSkull
        {
            get { return useSkull; }
            set { useSkull = value; Invalidate(); UpdateIO(); }
        }
        bool useSkull = true;

        [DisplayName("Dura Mater"), Category("Source Tissues"), Browsable(true),
        Description("Use dura mater tissue for parameter maps generation.")]
        public bool UseDuraMater
        {
            get { return useDuraMater; }
            set { useDuraMater = value; Invalidate(); UpdateIO(); }
        }
        bool useDuraMater = true;

        [DisplayName("Fat"), Category("Source Tissues"), Browsable(true),
        Description("Use fat tissue for parameter maps generation.")]
        public bool UseFat
        {
            get { return useFat; }
            set { useFat = value; Invalidate(); UpdateIO(); }
        }
        bool useFat = true;

        [DisplayName("Connective"), Category("Source Tissues"), Browsable(true),
        Description("Use connective tissue for parameter maps generation.")]
        public bool UseConnective
        {
            get { return useConnective; }
            set { useConnective = value; Invalidate(); UpdateIO(); }
        }
        bool useConnective = true;

        [DisplayName("Bone Marrow"), Category("Source Tissues"), Browsable(true),
        Description("Use bone marrow tissue for parameter maps generation.")]
        public bool UseBoneMarrow
        {
            get { return useBoneMarrow; }
            set { useBoneMarrow = value; Invalidate(); UpdateIO(); }
        }
        bool useBoneMarrow = true;

        [DisplayName("Muscles"), Category("Source Tissues"), Browsable(true),
        Description("Use muscle tissue for parameter maps generation.")]
        public bool UseMuscles
        {
            get { return useMuscles; }
            set { useMuscles = value; Invalidate(); UpdateIO(); }
        }
        bool useMuscles = true;

        [DisplayName("Muscles Skin"), Category("Source Tissues"), Browsable(true),
        Description("Use muscle/skin tissue for parameter maps generation.")]
        public bool UseMusclesSkin
        {
            get { return useMusclesSkin; }
            set { useMusclesSkin = value; Invalidate(); UpdateIO(); }
        }
        bool useMusclesSkin = true;

        [DisplayName("Gray Matter"), Category("Source Tissues"), Browsable(true),
        Description("Use gray matter for parameter maps generation.")]
        public bool UseGrayMatter
        {
            get { return useGrayMatter; }
            set { useGrayMatter = value; Invalidate(); UpdateIO(); }
        }
        bool useGrayMatter = true;

        [DisplayName("White Matter"), Category("Source Tissues"), Browsable(true),
        Description("Use white matter for parameter maps generation.")]
        public bool UseWhiteMatter
        {
            get { return useWhiteMatter; }
            set { useWhiteMatter = value; Invalidate(); UpdateIO(); }
        }
        bool useWhiteMatter = true;

        [DisplayName("Vessels"), Category("Source Tissues"), Browsable(true),
        Description("Use vessels for parameter maps generation.")]
        public bool UseVessels
        {
            get { return useVessels; }
            set { useVessels = value; Invalidate(); UpdateIO(); }
        }
        bool useVessels = true;

        /// <summary>
        /// Any flag in this group adds an output of the same name in UpdateIO. It also makes
        /// Evaluate build the PD map, because every parameter map except X is weighted by it.
        /// </summary>
        [DisplayName("PD"), Category("Output Maps"), Browsable(true), ReadOnly(false),
        Description("Enable proton density map output.")]
        public bool MapPD
        {
            get { return mapPD; }
            set { mapPD = value; Invalidate(); UpdateIO(); }
        }
        bool mapPD;

        [DisplayName("T1 [ms]"), Category("Output Maps"), Browsable(true), ReadOnly(false),
        Description("Enable T1 map output.")]
        public bool MapT1
        {
            get { return mapT1; }
            set { mapT1 = value; Invalidate(); UpdateIO(); }
        }
        bool mapT1;

        [DisplayName("T2 [ms]"), Category("Output Maps"), Browsable(true), ReadOnly(false),
        Description("Enable T2 map output.")]
        public bool MapT2
        {
            get { return mapT2; }
            set { mapT2 = value; Invalidate(); UpdateIO(); }
        }
        bool mapT2;

        [DisplayName("T2* [ms]"), Category("Output Maps"), Browsable(true), ReadOnly(false),
        Description("Enable T2* map output.")]
        public bool MapT2S
        {
            get { return mapT2S; }
            set { mapT2S = value; Invalidate(); UpdateIO(); }
        }
        bool mapT2S;

        [DisplayName("X"), Category("Output Maps"), Browsable(true), ReadOnly(false),
        Description("Enable susceptibility map output.")]
        public bool MapMSup
        {
            get { return mapMSup; }
            set { mapMSup = value; Invalidate(); UpdateIO(); }
        }
        bool mapMSup;

        /// <summary>
        /// Hidden from the property grid through Browsable(false), but UpdateIO and Evaluate handle
        /// this output exactly like the visible ones when the flag is set.
        /// </summary>
        [DisplayName("Ktrans [min⁻¹]"), Category("Output Maps"), Browsable(false), ReadOnly(false),
        Description("Enable Ktrans map output.")]
        public bool MapKT
        {
            get { return mapKT; }
            set { mapKT = value; Invalidate(); UpdateIO(); }
        }
        bool mapKT;

        [DisplayName("ve"), Category("Output Maps"), Browsable(false), ReadOnly(false),
        Description("Enable ve map output.")]
        public bool MapVE
        {
            get { return mapVE; }
            set { mapVE = value; Invalidate(); UpdateIO(); }
        }
        bool mapVE;

        [DisplayName("vp"), Category("Output Maps"), Browsable(false), ReadOnly(false),
        Description("Enable vp map output.")]
        public bool MapVP
        {
            get { return mapVP; }
            set { mapVP = value; Invalidate(); UpdateIO(); }
        }
        bool mapVP;

        /// <summary>
        /// Tissue outputs carry the fraction volume read (and resampled when EditFOV is on) by
        /// ReadPhantom for that tissue, with values in 0..1.
        /// </summary>
        [DisplayName("CSF"), Category("Output Tissues"), Browsable(true),
        Description("Output CSF tissue map.")]
        public bool MapCSF
        {
            get { return mapCSF; }
            set { mapCSF = value; Invalidate(); UpdateIO(); }
        }
        bool mapCSF;

        [DisplayName("Skull"), Category("Output Tissues"), Browsable(true),
        Description("Output skull tissue map.")]
        public bool MapSKL
        {
            get { return mapSKL; }
            set { mapSKL = value; Invalidate(); UpdateIO(); }
        }
        bool mapSKL;

        [DisplayName("Dura Mater"), Category("Output Tissues"), Browsable(true),
        Description("Output dura mater tissue map.")]
        public bool MapDUR
        {
            get { return mapDUR; }
            set { mapDUR = value; Invalidate(); UpdateIO(); }
        }
        bool mapDUR;

        [DisplayName("Fat"), Category("Output Tissues"), Browsable(true),
        Description("Output fat tissue map.")]
        public bool MapFAT
        {
            get { return mapFAT; }
            set { mapFAT = value; Invalidate(); UpdateIO(); }
        }
        bool mapFAT;

        [DisplayName("Connective"), Category("Output Tissues"), Browsable(true),
        Description("Output connective tissue map.")]
        public bool MapAFAT
        {
            get { return mapAFAT; }
            set { mapAFAT = value; Invalidate(); UpdateIO(); }
        }
        bool mapAFAT;

        [DisplayName("Bone Marrow"), Category("Output Tissues"), Browsable(true),
        Description("Output bone marrow matter tissue map.")]
        public bool MapBMR
        {
            get { return mapBMR; }
            set { mapBMR = value; Invalidate(); UpdateIO(); }
        }
        bool mapBMR;

        [DisplayName("Muscles"), Category("Output Tissues"), Browsable(true),
        Description("Output muscles matter tissue map.")]
        public bool MapMUS
        {
            get { return mapMUS; }
            set { mapMUS = value; Invalidate(); UpdateIO(); }
        }
        bool mapMUS;

        [DisplayName("Muscles Skin"), Category("Output Tissues"), Browsable(true),
        Description("Output muscles/skin matter tissue map.")]
        public bool MapMUSS
        {
            get { return mapMUSS; }
            set { mapMUSS = value; Invalidate(); UpdateIO(); }
        }
        bool mapMUSS;

        [DisplayName("Gray Matter"), Category("Output Tissues"), Browsable(true),
        Description("Output gray matter tissue map.")]
        public bool MapTGM
        {
            get { return mapTGM; }
            set { mapTGM = value; Invalidate(); UpdateIO(); }
        }
        bool mapTGM;

        [DisplayName("White Matter"), Category("Output Tissues"), Browsable(true),
        Description("Output white matter tissue map.")]
        public bool MapTWM
        {
            get { return mapTWM; }
            set { mapTWM = value; Invalidate(); UpdateIO(); }
        }
        bool mapTWM;

        [DisplayName("Vessels"), Category("Output Tissues"), Browsable(true),
        Description("Output vessels tissue map.")]
        public bool MapVES
        {
            get { return mapVES; }
            set { mapVES = value; Invalidate(); UpdateIO(); }
        }
        bool mapVES;

        /// <summary>
        /// Outputs the volume read from the bck file. After resampling, its voxels outside the
        /// source field hold 1.0 rather than ExtrapVal.
        /// </summary>
        [DisplayName("Background"), Category("Output Masks"), Browsable(true),
        Description("Enable background map output.")]
        public bool MapBAK
        {
            get { return mapBAK; }
            set { mapBAK = value; Invalidate(); UpdateIO(); }
        }
        bool mapBAK;

        /// <summary>
        /// When false, ReadPhantom skips ResampleImage, so every geometry value below is ignored
        /// and the volumes stay on the native 362 x 434 x 362 grid at 0.5 mm.
        /// </summary>
        [DisplayName("Edit"), Category("Geometry"), Browsable(true),
        Description("Enable modification of geometry. *Note: If not set, all geometry settings will be ignored and a default image size will be created.*")]
        public bool EditFOV
        {
            get { return editFOV; }
            set { editFOV = value; Invalidate(); UpdateIO(); }
        }
        bool editFOV;

        [DisplayName("Matrix X"), Category("Geometry"), Browsable(true)]
        [Description("Number of pixels in x-direction.")]
        public int MatrixX { get => matrixX; set { matrixX = value; Invalidate(); UpdateIO(); } }
        /// <summary>
        /// The size and spacing defaults match the native grid built in ReadPhantom. With zero
        /// offsets and zero angle, enabling EditFOV gives a grid of the same shape centred on the
        /// same point.
        /// </summary>
        int matrixX = 362;

        [DisplayName("Matrix Y"), Category("Geometry"), Browsable(true)]
        [Description("Number of pixels in y-direction.")]
        public int MatrixY { get => matrixY; set { matrixY = value; Invalidate(); UpdateIO(); } }
        int matrixY = 434;

        [DisplayName("Matrix Z"), Category("Geometry"), Browsable(true)]
        [Description("Number of pixels in z-direction.")]
        public int MatrixZ { get => matrixZ; set { matrixZ = value; Invalidate(); UpdateIO(); } }
        int matrixZ = 362;

        [DisplayName("Resolution X [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Resolution in x-direction, i.e. the size (in mm) of a pixel in the x-direction.")]
        public double DX { get => dX; set { dX = value; Invalidate(); UpdateIO(); } }
        double dX = 0.5;

        [DisplayName("Resolution Y [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Resolution in y-direction, i.e. the size (in mm) of a pixel in the y-direction.")]
        public double DY { get => dY; set { dY = value; Invalidate(); UpdateIO(); } }
        double dY = 0.5;

        [DisplayName("Resolution Z [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Resolution in z-direction, i.e. the size (in mm) of a pixel in the z-direction.")]
        public double DZ { get => dZ; set { dZ = value; Invalidate(); UpdateIO(); } }
        double dZ = 0.5;

        [DisplayName("Position offset X [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Offset in x-direction")]
        public double PosX { get => posX; set { posX = value; Invalidate(); UpdateIO(); } }
        /// <summary>
        /// The three offsets are passed to ResampleImage as one vector. There it is multiplied by
        /// the rotation before becoming the transform translation, so the shift follows the rotated
        /// axes.
        /// </summary>
        double posX;

        [DisplayName("Position offset Y [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Offset in y-direction")]
        public double PosY { get => posY; set { posY = value; Invalidate(); UpdateIO(); } }
        double posY;

        [DisplayName("Position offset Z [mm]"), Category("Geometry"), Browsable(true)]
        [Description("Offset in z-direction")]
        public double PosZ { get => posZ; set { posZ = value; Invalidate(); UpdateIO(); } }
        double posZ;

        [DisplayName("Rotation axis X"), Category("Geometry"), Browsable(true)]
        [Description("Rotation axis x-direction (not normalized).")]
        public double RotX { get => rotX; set { rotX = value; Invalidate(); UpdateIO(); } }
        double rotX;

        [DisplayName("Rotation axis Y"), Category("Geometry"), Browsable(true)]
        [Description("Rotation axis y-direction (not normalized).")]
        public double RotY { get => rotY; set { rotY = value; Invalidate(); UpdateIO(); } }
        double rotY;

        [DisplayName("Rotation axis Z"), Category("Geometry"), Browsable(true)]
        [Description("Rotation axis z-direction (not normalized).")]
        public double RotZ { get => rotZ; set { rotZ = value; Invalidate(); UpdateIO(); } }
        /// <summary>
        /// The default axis is (0, 0, 1). ResampleImage normalizes the axis, so only its direction
        /// matters; (0, 0, 5) behaves like the default.
        /// </summary>
        double rotZ = 1;

        [DisplayName("Rotation Angle [degrees]"), Category("Geometry"), Browsable(true)]
        [Description("The angle to rotate the image around the rotation axis. See the setting: Rotation axis RL/AP/SI.")]
        public double RotAngle { get => rotAngle; set { rotAngle = value; Invalidate(); UpdateIO(); } }
        /// <summary>
        /// Converted to radians in ResampleImage with the sign flipped before building the rigid
        /// transform.
        /// </summary>
        double rotAngle;

        [DisplayName("Extraolation value"), Category("Geometry"), Browsable(true)]
        [Description("Value of voxels outside the phantom.")]
        public double ExtrapVal { get => extrapVal; set { extrapVal = value; Invalidate(); UpdateIO(); } }
        /// <summary>
        /// Default pixel value for tissue volumes sampled outside the source field. The Background
        /// volume always uses 1.0 instead, so regions outside the source field are masked out of
        /// the PD-based maps.
        /// </summary>
        double extrapVal;

        [DisplayName("Interpolator"), Category("Geometry"), Browsable(true)]
        [Description("Interpolator used when resampling data.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator { get => interpolator; set { interpolator = value; Invalidate(); } }
        /// <summary>
        /// Converted by ITKEnumHelper.ConvertInterpolatorEnum when ResampleImage configures the
        /// filter. The setter only invalidates and does not rebuild the outputs.
        /// </summary>
        ITKEnumHelper.ResampleInterpolatorType interpolator;


        /// <summary>
        /// Sets the node's display name, description, tooltip, version and reference list, then
        /// redraws. UpdateIO is not called here, so the node has no outputs until one of the
        /// setters that call it runs.
        /// </summary>
        public NodePhantomBrainwebMR() : base()
        {
            Name = "Brainweb MR";
            Description = "Digital Phantom";
            ToolTip = "This node uses the BrainWeb data to produce tissue- and parameter-maps.";
            NodeVersion = "0.1";
            References.Add(@"http://www.bic.mni.mcgill.ca/brainweb/");
            References.Add(@"C.A. Cocosco, V. Kollokian, R.K.-S. Kwan, A.C. Evans : ""BrainWeb: Online Interface to a 3D MRI Simulated Brain Database"" NeuroImage, vol.5, no.4, part 2 / 4, S425, 1997-- Proceedings of 3 - rd International Conference on Functional Mapping of the Human Brain, Copenhagen, May 1997.");
            References.Add(@"R.K.-S. Kwan, A.C. Evans, G.B. Pike : ""MRI simulation - based evaluation of image - processing and classification methods"" IEEE Transactions on Medical Imaging. 18(11):1085 - 97, Nov 1999.");
            References.Add(@"R.K.-S. Kwan, A.C. Evans, G.B. Pike : ""An Extensible MRI Simulator for Post - Processing Evaluation"" Visualization in Biomedical Computing(VBC'96). Lecture Notes in Computer Science, vol. 1131. Springer-Verlag, 1996. 135-140.");
            References.Add(@"D.L. Collins, A.P. Zijdenbos, V. Kollokian, J.G. Sled, N.J. Kabani, C.J. Holmes, A.C. Evans : ""Design and Construction of a Realistic Digital Brain Phantom"" IEEE Transactions on Medical Imaging, vol.17, No.3, p.463--468, June 1998.");
            References.Add(@"B. Aubert-Broche, D.L. Collins, A.C. Evans: ""A new improved version of the realistic digital brain phantom"" NeuroImage, in review - 2006.");
            References.Add(@"B. Aubert-Broche, M. Griffin, G.B. Pike, A.C. Evans and D.L. Collins: ""20 new digital brain phantoms for creation of validation image data bases"" IEEE TMI, in review - 2006");
            Redraw();
        }

        /// <summary>
        /// Rebuilds the outputs from scratch. RemoveAllIO clears the current set, then one
        /// Image4DFloat output is added per enabled flag in a fixed order, and AddFieldInputs runs
        /// last. The names added here are the keys Evaluate switches on and looks up in the phantom
        /// dictionary.
        /// </summary>
        void UpdateIO()
        {
            RemoveAllIO();

            if (MapPD) AddOutput<Image4DFloat>("PD");
            if (MapT1) AddOutput<Image4DFloat>("T1");
            if (MapT2) AddOutput<Image4DFloat>("T2");
            if (MapT2S) AddOutput<Image4DFloat>("T2*");
            if (MapMSup) AddOutput<Image4DFloat>("X");

            if (MapKT) AddOutput<Image4DFloat>("Ktrans");
            if (MapVE) AddOutput<Image4DFloat>("ve");
            if (MapVP) AddOutput<Image4DFloat>("vp");

            if (MapCSF) AddOutput<Image4DFloat>("CSF");
            if (MapSKL) AddOutput<Image4DFloat>("Skull");
            if (MapDUR) AddOutput<Image4DFloat>("Dura Mater");
            if (MapFAT) AddOutput<Image4DFloat>("Fat");
            if (MapAFAT) AddOutput<Image4DFloat>("Connective");
            if (MapBMR) AddOutput<Image4DFloat>("Bone Marrow");
            if (MapMUS) AddOutput<Image4DFloat>("Muscles");
            if (MapMUSS) AddOutput<Image4DFloat>("Muscles Skin");
            if (MapTGM) AddOutput<Image4DFloat>("Gray Matter");
            if (MapTWM) AddOutput<Image4DFloat>("White Matter");
            if (MapVES) AddOutput<Image4DFloat>("Vessels");
            if (MapBAK) AddOutput<Image4DFloat>("Background");

            AddFieldInputs();
        }

        /// <summary>
        /// Returns the number in column value of the first row whose first cell reads tissue; any
        /// later row with the same name is ignored. double.Parse uses the current culture, so the
        /// table's decimal separator must match it. A missing tissue reaches the exception below,
        /// and a missing column name makes the DataRow indexer throw.
        /// </summary>
        private double GetValue(string tissue, string value, DataTable table)
        {
            foreach (DataRow row in table.Rows)
            {
                if (row.ItemArray[0].ToString() == tissue)
                {
                    return double.Parse(row[value].ToString());
                }
            }
            throw new Exception("Tissue or value not found");
        }

        /// <summary>
        /// Computes, voxel by voxel, the sum over the given tissues of fraction times that tissue's
        /// PD, restricted to voxels where the background value is exactly 0. Other voxels keep the
        /// zero of the empty clone. Example: a voxel that is 0.6 of a tissue with PD 0.8 and 0.4 of
        /// one with PD 0.7 gets 0.48 + 0.28 = 0.76. The non-zero voxels of this result later decide
        /// where every PD-weighted map is defined.
        /// </summary>
        private Image4DFloat CalculatePdMap(Dictionary<string, Image4DFloat> dict, Image4DFloat bg, string name)
        {//IMPORTANT: Uses background! Only calculates tissue regions!
            // The result takes its grid from the first tissue in the dictionary, so all tissue
            // volumes must share one grid. An empty dictionary makes First throw.
            Image4DFloat result = dict.First().Value.CloneEmpty3D(name);
            // The table is rebuilt from the string on every call, so edits to Parameters take
            // effect on the next Evaluate.
            DataTable data = parameters.ToDataTable();
            foreach (string key in dict.Keys)
            {
                Image4DFloat tissue = dict[key];
                float maps_val = (float)GetValue(key, "PD", data);
                for (int j = 0; j < result.Count; j++)
                {
                    // Background values from ReadRaw lie in 0..1, so only voxels whose raw byte
                    // was the lowest value count as inside. After resampling, out-of-field
                    // background voxels hold 1 and are excluded here.
                    if (bg[j] == 0)
                    {
                        result[j] += (tissue[j] * maps_val);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Computes a PD-weighted mean of one parameter: each tissue adds fraction times PD times
        /// its value, divided by the voxel's total PD. Example: fractions 0.5 and 0.5, PD 1 and
        /// 0.5, and values 0.2 and 0.4 give pd 0.75 and a result of (0.1 + 0.1) / 0.75, about
        /// 0.267. Voxels with pd 0 are skipped and keep 0.
        /// </summary>
        private Image4DFloat CalculateMapNonInv(Dictionary<string, Image4DFloat> dict, Image4DFloat pd, string name)
        {
            Image4DFloat result = dict.First().Value.CloneEmpty3D(name);
            DataTable data = parameters.ToDataTable();

            foreach (string key in dict.Keys)
            {
                Image4DFloat tissue = dict[key];
                float maps_val = (float)GetValue(key, "PD", data);
                // name is the output name and doubles as the table column, for example Ktrans or
                // ve.
                float tissue_pres = (float)GetValue(key, name, data);
                for (int j = 0; j < result.Count; j++)
                {
                    if (pd[j] != 0)
                    {
                        result[j] += (tissue[j] * tissue_pres * maps_val / pd[j]);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Computes a fraction-weighted sum of each tissue's value, with no PD weighting and no
        /// background test, so every voxel of the grid is filled. Example: fractions 0.3 and 0.7
        /// with values 2 and 4 give 0.6 + 2.8 = 3.4. Out-of-field voxels get ExtrapVal times the
        /// sum of the values.
        /// </summary>
        private Image4DFloat CalculateX(Dictionary<string, Image4DFloat> dict, string name)
        {
            Image4DFloat result = dict.First().Value.CloneEmpty3D(name);
            DataTable data = parameters.ToDataTable();

            foreach (string key in dict.Keys)
            {
                Image4DFloat tissue = dict[key];
                float tissue_pres = (float)GetValue(key, name, data);
                for (int j = 0; j < result.Count; j++)
                {
                    result[j] += (tissue[j] * tissue_pres);
                }
            }
            return result;
        }

        /// <summary>
        /// Each tissue adds fraction times (value + 1000), and the loop below takes 1000 off every
        /// voxel. This equals the weighted sum of values plus (1 - total fraction) times -1000, so
        /// any uncovered share counts as -1000. Example: a voxel that is 0.5 of a tissue with value
        /// 40 gives 0.5 * 1040 - 1000 = -480, and a voxel with no tissue gives -1000.
        /// </summary>
        private Image4DFloat CalculateHUMap(Dictionary<string, Image4DFloat> dict, string name)
        {//IMPORTANT! Assumes that phantom bg tissue complements tissue HU values
            Image4DFloat result = dict.First().Value.CloneEmpty3D(name);
            DataTable data = parameters.ToDataTable();

            foreach (string key in dict.Keys)
            {
                Image4DFloat tissue = dict[key];
                float param = (float)GetValue(key, name, data) + 1000;
                for (int j = 0; j < result.Count; j++)
                {
                    result[j] += (tissue[j] * param);
                }
            }
            for (int j = 0; j < result.Count; j++)
            {
                // Applied to every voxel, including those no tissue touched, which therefore end
                // at -1000.
                result[j] = result[j] - 1000; // Remove the 1000 extra added
            }
            return result;
        }

        /// <summary>
        /// Combines per-tissue times through their rates: it sums fraction * PD / (pd * T) per
        /// voxel and then takes the reciprocal, which gives a PD-weighted harmonic mean. Example:
        /// fractions 0.5 and 0.5 with PD 1 each (pd 1) and T 1000 and 500 give 0.0005 + 0.001 =
        /// 0.0015, and a result of about 667.
        /// </summary>
        private Image4DFloat CalculateMapInv(Dictionary<string, Image4DFloat> dict, Image4DFloat pd, string name)
        {
            Image4DFloat result = dict.First().Value.CloneEmpty3D(name);
            DataTable data = parameters.ToDataTable();

            foreach (string key in dict.Keys)
            {
                Image4DFloat tissue = dict[key];
                float maps_val = (float)GetValue(key, "PD", data);
                float tissue_pres = (float)GetValue(key, name, data);
                for (int j = 0; j < result.Count; j++)
                {
                    if (pd[j] != 0)
                    {
                        result[j] += (tissue[j] * maps_val / pd[j] / tissue_pres);
                    }
                }
            }
            // The inversion uses the same pd test as the summing loop, so voxels left at 0 are
            // never inverted and stay 0.
            for (int j = 0; j < result.Count; j++)//Invert map if calculated value is not zero
            {
                if (pd[j] != 0)
                {
                    result[j] = 1 / result[j];
                }
            }
            //Tissues are already filtered using background
            return result;
        }

        /// <summary>
        /// Runs the whole pipeline on each evaluation. It reads and optionally resamples every
        /// phantom volume, filters the source tissues, computes the requested parameter maps, then
        /// assigns outputs and marks them ready. The phantom files are read from disk on every
        /// call.
        /// </summary>
        public override void Evaluate()
        {
            // Make maps e.g. { PD -> Image, ... }
            Dictionary<string, Image4DFloat> maps = new Dictionary<string, Image4DFloat>();

            // Get original data, add background mask and copy tissue map list
            // where unchecked tissues are excluded
            Dictionary<string, Image4DFloat> dict = ReadPhantom();
            // newDict holds only the ticked source tissues and never Background, so the background
            // volume serves only as the mask passed to CalculatePdMap. If a parameter map is
            // requested with every source tissue unticked, newDict is empty and the First call in
            // the Calculate methods throws.
            Dictionary<string, Image4DFloat> newDict = new Dictionary<string, Image4DFloat>();
            if (UseCSF) newDict.Add("CSF", dict["CSF"]);
            if (UseSkull) newDict.Add("Skull", dict["Skull"]);
            if (UseDuraMater) newDict.Add("Dura Mater", dict["Dura Mater"]);
            if (UseFat) newDict.Add("Fat", dict["Fat"]);
            if (UseConnective) newDict.Add("Connective", dict["Connective"]);
            if (UseBoneMarrow) newDict.Add("Bone Marrow", dict["Bone Marrow"]);
            if (UseMuscles) newDict.Add("Muscles", dict["Muscles"]);
            if (UseMusclesSkin) newDict.Add("Muscles Skin", dict["Muscles Skin"]);
            if (UseGrayMatter) newDict.Add("Gray Matter", dict["Gray Matter"]);
            if (UseWhiteMatter) newDict.Add("White Matter", dict["White Matter"]);
            if (UseVessels) newDict.Add("Vessels", dict["Vessels"]);

            // The PD map is built whenever any parameter output is enabled, even if PD itself is
            // not an output, because most of those maps divide by it.
            bool mp = false;
            if (MapPD || MapT1 || MapT2 || MapT2S || MapMSup || MapKT || MapVE || MapVP) mp = true;

            if (mp)
            {
                // Computed once and reused by the T1, T2, T2*, Ktrans, ve and vp cases below.
                Image4DFloat mapPD = CalculatePdMap(newDict, dict["Background"], "PD");
                foreach (string oKey in Outputs.Keys)
                {
                    // Tissue and Background outputs are already keys of dict and are passed
                    // through by the loop further down, so only parameter-map names reach the
                    // switch.
                    if (!dict.ContainsKey(oKey))
                    {
                        switch (oKey)
                        {
                            case ("HU"):
                                {
                                    Image4DFloat hu = CalculateHUMap(newDict, oKey);
                                    maps.Add(oKey, hu);
                                    break;
                                }
                            case ("PD"):
                                {
                                    maps.Add(oKey, mapPD);
                                    break;
                                }
                            case ("T1"):
                                {
                                    Image4DFloat T1 = CalculateMapInv(newDict, mapPD, oKey);
                                    maps.Add(oKey, T1);
                                    break;
                                }
                            case ("T2"):
                                {
                                    Image4DFloat T2 = CalculateMapInv(newDict, mapPD, oKey);
                                    maps.Add(oKey, T2);
                                    break;
                                }
                            case ("T2*"):
                                {
                                    // The table column T2* is read, but the image is renamed; the
                                    // output key stays T2*.
                                    Image4DFloat T2s = CalculateMapInv(newDict, mapPD, "T2*");
                                    T2s.Name = "T2 Star";
                                    maps.Add(oKey, T2s);
                                    break;
                                }
                            case ("X"):
                                {
                                    Image4DFloat X = CalculateX(newDict, oKey);
                                    maps.Add(oKey, X);
                                    break;
                                }
                            case ("Ktrans"):
                                {
                                    Image4DFloat val = CalculateMapNonInv(newDict, mapPD, oKey);
                                    maps.Add(oKey, val);
                                    break;
                                }
                            case ("ve"):
                                {
                                    Image4DFloat val = CalculateMapNonInv(newDict, mapPD, oKey);
                                    maps.Add(oKey, val);
                                    break;
                                }
                            case ("vp"):
                                {
                                    Image4DFloat val = CalculateMapNonInv(newDict, mapPD, oKey);
                                    maps.Add(oKey, val);
                                    break;
                                }
                            // Devault: Tissue maps
                            default:
                                {
                                    // Any other name gets an all-zero volume on the grid of the
                                    // first phantom volume.
                                    maps.Add(oKey, dict.First().Value.CloneEmpty3D(oKey));
                                    break;
                                }
                        }
                    }
                }
            }

            // Add the tissue maps to output
            foreach (string key in Outputs.Keys)
            {
                // A computed map takes precedence over a phantom volume of the same name. Phantom
                // volumes are assigned only to outputs declared as Image4DFloat, which every
                // output added in UpdateIO is.
                if (maps.ContainsKey(key))
                {
                    Outputs[key].SetValue(maps[key]);
                }
                else if (dict.ContainsKey(key) && Outputs[key].ValueType == typeof(Image4DFloat))
                {
                    Outputs[key].SetValue(dict[key]);
                }
            }
            // Set all as ready
            SetAllOutputsReady();
        }

        /// <summary>
        /// Fills a Matrix3 from a flat nine-element vector, putting element i + 3*j at M[i, j]. For
        /// example, VD[1] lands in M[1, 0] and VD[3] in M[0, 1]. It is used with the flat matrix
        /// returned by the rigid transform.
        /// </summary>
        private Matrix3 VDtoM3(VectorDouble VD)
        {
            Matrix3 M = new Matrix3();
            for (int i = 0; i < 3; i++)
                for (int j = 0; j < 3; j++) M[i, j] = VD[i + 3 * j];
            return M;
        }

        /// <summary>
        /// Adds the three components of a Vector3 to an ITK VectorDouble so points and axes can be
        /// passed to SimpleITK; VDtoV3 below reads the first three elements back.
        /// </summary>
        private VectorDouble V3toVD(Vector3 v3)
        {
            VectorDouble vd = new VectorDouble(3) { v3[0], v3[1], v3[2] };
            return vd;
        }
        private Vector3 VDtoV3(VectorDouble vd)
        {
            Vector3 v3 = new Vector3(vd[0], vd[1], vd[2]);
            return v3;
        }

        /// <summary>
        /// Resamples image onto a grid rotated by angle degrees about axis through the input's
        /// centre and shifted by Position. It returns the result with the rotated orientation and
        /// position set, and samples falling outside the input take ExtrapVal.
        /// </summary>
        Image4DFloat ResampleImage(Image4DFloat image,
            int SizeX, int SizeY, int SizeZ,
            double VoxelSizeX, double VoxelSizeY, double VoxelSizeZ,
            Vector3 axis, double angle, Vector3 Position, float ExtrapVal)
        {
            // Save the orientation and position, because, they will be lost
            // when we clone and replace the voxel values in the image
            Vector3 OriginalSize = new Vector3(
                (image.SizeX - 1) * image.VoxelSizeX / 2,
                (image.SizeY - 1) * image.VoxelSizeY / 2,
                (image.SizeZ - 1) * image.VoxelSizeZ / 2);
            // Physical centre of the input: its position plus the orientation applied to half the
            // extent. On the native grid, half the x extent is (362 - 1) * 0.5 / 2 = 90.25 mm, so
            // the -90.25 position set in ReadPhantom puts the centre at x = 0 for an identity
            // orientation.
            Vector3 Centre = image.Position + (image.Orientation * OriginalSize);

            Vector3 NotRotatedOutputSize = new Vector3(
                (SizeX - 1) * VoxelSizeX / 2,
                (SizeY - 1) * VoxelSizeY / 2,
                (SizeZ - 1) * VoxelSizeZ / 2);
            // Origin of an unrotated output grid of the requested size, centred on the same point,
            // so changing matrix size or spacing keeps the field of view centred. For example, 200
            // voxels at 1 mm place the origin 99.5 mm before the centre along that axis.
            Vector3 NotRotatedPosition = Centre - (image.Orientation * NotRotatedOutputSize);

            // Only the direction of the user axis is kept, so its length does not change the
            // rotation.
            axis = axis.Normalize();
            //Rotate in PCS
            // Convert NP arrays to VectorDouble format for ITK input
            VectorDouble Orientation = new VectorDouble(3) {
            VoxelSizeX, VoxelSizeY,VoxelSizeZ};
            VectorDouble rotationAxis = V3toVD(axis);
            // Degrees are converted to radians with the sign flipped. The resample transform maps
            // output points into the input, so the content appears turned by the inverse of this
            // rotation.
            double radians = -angle * 2 * Math.PI / 360;
            Vector3 translation = Position;
            //Orientation and position of the final volume

            // Create 3D rotation transformation
            VersorRigid3DTransform rigidTransform = new VersorRigid3DTransform(rotationAxis, radians, new VectorDouble(3) { 0, 0, 0 },
                V3toVD(Centre));

            // With zero translation and centre c, the transform is T(p) = R(p - c) + c, so
            // T(Position) - T(0) = R * Position. This becomes the translation, meaning the offset
            // is applied along the rotated axes.
            VectorDouble tr = V3toVD(VDtoV3(rigidTransform.TransformPoint(V3toVD(translation)))
                - VDtoV3(rigidTransform.TransformPoint(new VectorDouble(3) { 0, 0, 0 })));
            rigidTransform.SetTranslation(tr);

            // Transform 3D output position (with FOV centre not at ImPos)
            Vector3 RotatedImagePosition = VDtoV3(rigidTransform.TransformPoint(V3toVD(NotRotatedPosition)));
            // The transform's flat rotation matrix is converted by VDtoM3 and inverted to give the
            // direction stored on the returned image.
            VectorDouble matrix = rigidTransform.GetMatrix();
            Matrix3 RotatedMatrix = VDtoM3(matrix).Inverse();

            // Create a resampling filter that will move the image
            ResampleImageFilter filter = new ResampleImageFilter();

            //Transform the image			
            filter.SetTransform(rigidTransform);
            // The origin stays the unrotated one, since the rotation and shift are carried by the
            // transform; the rotated position is written only to the returned image.
            filter.SetOutputOrigin(V3toVD(NotRotatedPosition));
            filter.SetOutputPixelType(PixelIDValueEnum.sitkFloat32);

            // The size comes from the node's MatrixX, MatrixY and MatrixZ properties.
            VectorUInt32 imResampleSize = new VectorUInt32(3);
            imResampleSize.Add((uint)MatrixX);
            imResampleSize.Add((uint)MatrixY);
            imResampleSize.Add((uint)MatrixZ);
            filter.SetSize(imResampleSize);
            // Orientation holds the three voxel sizes, so this sets the output spacing.
            filter.SetOutputSpacing(Orientation);
            filter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
            // Samples that map outside the input volume receive this value; ReadPhantom passes 1.0
            // for Background and ExtrapVal for tissues.
            filter.SetDefaultPixelValue(ExtrapVal);
            // The template supplies the Image4DFloat shape, spacing, rotated position and
            // direction that the ITK result is copied into. Its metadata is cloned from the input
            // so tags such as PatientID carry over.
            Image4DFloat Template = Image4DFloat.CreateEmpty("Template",
                MatrixX, MatrixY, MatrixZ, 1, DX, DY, DZ,
                RotatedImagePosition, RotatedMatrix);
            Template.Metadata = image.Metadata.Clone();
            // Calculate!
            // http://simpleitk.org/SimpleITK-Notebooks/03_Image_Details.html
            itk.simple.Image output_image = filter.Execute(image.ToItkImage());
            Image4DFloat new_image = Image4D.CopyVoxels(Template, output_image);
            // Orientation and position are applied again after CopyVoxels so the returned image
            // carries the rotated frame.
            new_image.SetOrientation(RotatedMatrix);
            new_image.SetPosition(RotatedImagePosition);
            return new_image;
        }

        /// <summary>
        /// Loads all twelve phantom volumes for the selected subject into a dictionary keyed by
        /// tissue name, including Background. Each volume is read into its own clone of a single
        /// template that carries the metadata. A missing folder or file makes the FileStream in
        /// ReadRaw throw.
        /// </summary>
        public Dictionary<string, Image4DFloat> ReadPhantom()
        {
            // Create generic image 4D
            Image4DFloat template = Image4DFloat.CreateEmpty("temp", 362, 434, 362);
            template.SetVoxelSize(0.5, 0.5, 0.5);
            // With 0.5 mm voxels, these offsets put the grid centre at (0, -18, 18) mm for an
            // identity orientation.
            template.SetPosition(-90.25, -126.25, -72.25);

            MetaNode meta = new MetaNode();
            meta.Add("PatientID", subject.ToString());
            meta.Add("PatientName", "Brainweb Phantom");
            // A new UID is generated on each call and set on the template before any volume is
            // cloned from it.
            meta.Add("FrameOfReferenceUID", DicomHelper.GetUID());
            meta.Add("PatientPosition", "HFS");

            // Series date and time come from the local clock at the moment of reading.
            string date = DateTime.Now.ToString("yyyyMMdd");
            string time = DateTime.Now.ToString("HHmmss");
            meta.Add("SeriesDate", date);
            meta.Add("SeriesTime", time);
            template.Metadata[0] = meta;

            Dictionary<string, Image4DFloat> output = new Dictionary<string, Image4DFloat>();
            // Files are looked up in External\Brainweb\<subject> beside the executing assembly,
            // using backslash separators. For example, Subject05 and White Matter give
            // ...\External\Brainweb\Subject05\subject05_wm_v.rawb.gz.
            string path = new FileInfo(Assembly.GetExecutingAssembly().Location).DirectoryName + @"\External\Brainweb\" + subject.ToString() + @"\";
            string prefix = subject.ToString().ToLower() + "_";
            string suffix = @"_v.rawb.gz";
            // Connective is read from the fat2 file. These keys must match the UpdateIO output
            // names and the first column of the parameter table.
            foreach (KeyValuePair<string, string> tissue in new Dictionary<string, string>() {
                {"Background",  path + prefix + "bck"           + suffix},
                {"CSF",         path + prefix + "csf"           + suffix},
                {"Dura Mater",  path + prefix + "dura"          + suffix},
                {"Fat",         path + prefix + "fat"           + suffix},
                {"Connective",  path + prefix + "fat2"          + suffix},
                {"Gray Matter", path + prefix + "gm"            + suffix},
                {"Bone Marrow", path + prefix + "marrow"        + suffix},
                {"Muscles Skin",path + prefix + "muscles_skin"  + suffix},
                {"Muscles",     path + prefix + "muscles"       + suffix},
                {"Skull",       path + prefix + "skull"         + suffix},
                {"Vessels",     path + prefix + "vessels"       + suffix},
                {"White Matter",path + prefix + "wm"            + suffix}
            })
            {
                Image4DFloat im = ReadRaw(tissue.Value, template.Clone3D());
                // First, rotate (custom) background image in phantom to get all tissues rotated
                // Second, resample all tissues accordingly
                if (EditFOV)
                {
                    // Background uses 1.0 outside the source field so those voxels count as
                    // background and are excluded by CalculatePdMap, while tissues use ExtrapVal.
                    if (tissue.Key == "Background")
                    {
                        im = ResampleImage(im, MatrixX, MatrixY, MatrixZ, DX, DY, DZ,
                            new Vector3(RotX, RotY, RotZ), RotAngle,
                            new Vector3(PosX, PosY, PosZ), 1.0f);
                    }
                    else
                    {
                        im = ResampleImage(im, MatrixX, MatrixY, MatrixZ, DX, DY, DZ,
                            new Vector3(RotX, RotY, RotZ), RotAngle,
                            new Vector3(PosX, PosY, PosZ), (float)ExtrapVal);
                    }
                }
                output.Add(tissue.Key, im);
            }
            return output;
        }

        /// <summary>
        /// Readin a zipped .raw 8-bit signed (Visible Human study format) file containing one of the BrainWeb tissues,
        /// adjust value shift and convert it to single precision float. Flip Y-axis no matter what is set in the input image.
        /// </summary>
        /// <returns>The image will always be 362x434x362 with 0.5mm isotropic voxel size. Image position and direction are the original values from the website.</returns>
        public Image4DFloat ReadRaw(string filename, Image4DFloat image)
        {
            // Each signed byte b becomes (b + 128) / 255, so -128 maps to 0 and 127 maps to 1. If
            // the file holds fewer than image.Count bytes, ReadSByte throws EndOfStreamException.
            double offset = -128;
            double scale = 1.0 / 255.0;
            using (FileStream fs = new FileStream(filename, FileMode.Open, FileAccess.Read))
            {
                using (GZipStream gZipStream = new GZipStream(fs, CompressionMode.Decompress))
                {
                    using (MemoryStream memStr = new MemoryStream())
                    {
                        // The whole decompressed volume is buffered in memory, which is about 57
                        // MB for 362 * 434 * 362 bytes.
                        gZipStream.CopyTo(memStr);
                        gZipStream.Close();
                        memStr.Position = 0; // Reset since copying changes position
                        using (BinaryReader br = new BinaryReader(memStr))
                        {
                            for (int i = 0; i < image.Count; i++)
                            {
                                // Voxel i of the file is written at its Y-mirrored index, so the
                                // first row of each file slice becomes the last row of that slice
                                // in the image.
                                image[FlipYIndex(i, image.SizeX, image.SizeY, image.SizeZ)] = (float)((br.ReadSByte() - offset) * scale);
                            }
                        }
                    }
                }
            }

            return image;
        }

        /// <summary>
        /// Splits an x-fastest linear index into x, y and z, then rebuilds it with y mirrored to ny
        /// - 1 - y. With nx 362 and ny 434, i = 0 maps to 362 * 433 = 156746, and i = 362 (y 1)
        /// maps to 362 * 432 = 156384. Applying the mapping twice returns the original index.
        /// </summary>
        private int FlipYIndex(int i, int nx, int ny, int nz)
        {
            int nxy = nx * ny;
            int z = i / (nxy);
            i -= z * nxy;
            int y = i / (nx);
            int x = i - nx * y;
            i = z * nxy + nx * (ny - y - 1) + x;
            return i;
        }

    }
}
