/*
 * Picks one structure from an RT-struct collection by name, renders it onto the grid of a
 * reference image as a fractional-coverage Smooth Mask, and thresholds that into a boolean Mask
 * with statistics. Evaluate tries each comma-separated name in StructName in order, matching with
 * CaseSensitive and Cond, then clones the first hit and initializes it with the end cap thickness.
 * The initial and adaptive supersampling settings are packed into two SuperSampleParameters for
 * StructureHelper.Render, and Threshold with DivType decides which rendered voxels become true. If
 * no name matches, the exception message lists the searched names and every available ROI name.
 */
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.StringUtils;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeStructProcessor : Node
    {
        private string structName;
        private bool caseSensitive;
        private ComparatorCondition cond;
        private bool dss;
        private bool useSc;
        /// <summary>
        /// Initial supersampling settings; the a-prefixed fields below hold the matching adaptive
        /// settings.
        /// </summary>
        private SuperSampleParameters.SuperSampleMethod iSampleMethod;
        private int divX;
        private int divY;
        private int divZ;
        private int numPoint;
        private SuperSampleParameters.SuperSampleMethod aiSampleMethod;
        private int adivX;
        private int adivY;
        private int adivZ;
        private int anumPoint;
        /// <summary>
        /// Threshold is stored in percent, from 0 to 100, and converted to a fraction in Evaluate.
        /// </summary>
        private double threshold;
        private NodeImageToMask.Dividetype divType;
        /// <summary>
        /// End cap thickness in mm, handed to Initialize on the chosen structure.
        /// </summary>
        private double ect;
        /// <summary>
        /// Defaults for the dynamic supersampling settings; their setters keep them inside open
        /// ranges.
        /// </summary>
        private double mError = 0.08;
        private int mIter = 5;
        private double sCond = 15.0;

        /// <summary>
        /// Evaluate splits this on commas and trims each entry before matching.
        /// </summary>
        [DisplayName("Structure Name(s)"), Category("Struct Selection"), Browsable(true), Description("Name of the structure to render, if you define several structures as a comma separated list it will render the first structure that matches.")]
        public string StructName { get => structName; set { structName = value; Invalidate(); } }
        [DisplayName("Condition"), Category("Struct Selection"), Browsable(true), Description("Condition to use when matching strings to find the structure.")]
        public ComparatorCondition Cond { get => cond; set { cond = value; Invalidate(); } }
        [DisplayName("Case Sensitive"), Category("Struct Selection"), Browsable(true), Description("When enabled a case sensitive string match will be used.")]
        public bool CaseSensitive { get => caseSensitive; set { caseSensitive = value; Invalidate(); } }
        [DisplayName("Use Dynamic Supersampling"), Category("Dynamic Supersampling"), Browsable(true), Description("When enabled a case sensitive string match will be used.")]
        public bool DSS { get => dss; set { dss = value; Invalidate(); } }
        /// <summary>
        /// Values outside the open range 0 to 100 are ignored, and the previous value is kept.
        /// </summary>
        [DisplayName("Maximum Volume Error(%)"), Category("Dynamic Supersampling"), Browsable(true), Description("The tolerance of difference between the numeric volumes calculated directly from the RT-struct polygons and the rendered Smooth Mask.")]
        public double MError { get => mError; set { if (value > 0.0 && value < 100.0) { mError = value; Invalidate(); } } }
        /// <summary>
        /// Only 1 to 99 iterations are accepted.
        /// </summary>
        [DisplayName("Maximum Iterations"), Category("Dynamic Supersampling"), Browsable(true), Description("Sets the maximum number of iterations of adaptive supersumpling to reach Maximum Volume Error (%) before breaking.")]
        public int MIter { get => mIter; set { if (value > 0 && value < 100) { mIter = value; Invalidate(); } } }
        [DisplayName("Use Error Stopping Criteria"), Category("Dynamic Supersampling"), Browsable(true), Description("If set, the automatic upsampling will stop if the volume error doesn't change between iteration.")]
        public bool UseSc { get => useSc; set { useSc = value; Invalidate(); } }
        [DisplayName("Error Stopping Criteria(%)"), Category("Dynamic Supersampling"), Browsable(true), Description("If using error stopping criteria the automatic upsampling will stop if the absolute volume error doesn't change by at least this much compared to the error of the previous iteration.")]
        public double SCond { get => sCond; set { if (value > 0.0 && value < 100.0) { sCond = value; Invalidate(); } } }
        [DisplayName("Method"), Category("Initial Supersampling"), Browsable(true), Description("Sets the initial supersampling method.")]
        public SuperSampleParameters.SuperSampleMethod ISampleMethod { get => iSampleMethod; set { iSampleMethod = value; Invalidate(); } }
        /// <summary>
        /// Division counts and point counts below 1 are rejected here and in the properties that
        /// follow.
        /// </summary>
        [DisplayName("Grid Divisions X"), Category("Initial Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the X-direction for grid supersampling.")]
        public int DivX { get => divX; set { if (value > 0) { divX = value; Invalidate(); } } }
        [DisplayName("Grid Divisions Y"), Category("Initial Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the Y-direction for grid supersampling.")]
        public int DivY { get => divY; set { if (value > 0) { divY = value; Invalidate(); } } }
        [DisplayName("Grid Divisions Z"), Category("Initial Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the Z-direction for grid supersampling.")]
        public int DivZ { get => divZ; set { if (value > 0) { divZ = value; Invalidate(); } } }
        [DisplayName("Number of Points"), Category("Initial Supersampling"), Browsable(true), Description("Sets the number of sub voxel points to generate for random supersampling.")]
        public int NumPoints { get => numPoint; set { if (value > 0) { numPoint = value; Invalidate(); } } }
        [DisplayName("Adaptive Method"), Category("Adaptive Supersampling"), Browsable(true), Description("Sets the adaptive supersampling method. Can only be used if initial supersampling is used, it will resample any voxel that has a value >0 and <1 after the initial supersampling.")]
        public SuperSampleParameters.SuperSampleMethod AISampleMethod { get => aiSampleMethod; set { aiSampleMethod = value; Invalidate(); } }
        [DisplayName("Adaptive Grid Divisions X"), Category("Adaptive Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the X-direction for grid supersampling.")]
        public int ADivX { get => adivX; set { if (value > 0) { adivX = value; Invalidate(); } } }
        [DisplayName("Adaptive Grid Divisions Y"), Category("Adaptive Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the Y-direction for grid supersampling.")]
        public int ADivY { get => adivY; set { if (value > 0) { adivY = value; Invalidate(); } } }
        [DisplayName("Adaptive Grid Divisions Z"), Category("Adaptive Supersampling"), Browsable(true), Description("Sets the number of sub voxel divisions in the Z-direction for grid supersampling.")]
        public int ADivZ { get => adivZ; set { if (value > 0) { adivZ = value; Invalidate(); } } }
        [DisplayName("Adaptive Number of Points"), Category("Adaptive Supersampling"), Browsable(true), Description("Sets the number of sub voxel points to generate for random supersampling.")]
        public int ANumPoints { get => anumPoint; set { if (value > 0) { anumPoint = value; Invalidate(); } } }
        /// <summary>
        /// Accepts 0 to 100 inclusive; at 50 with HigherOrEqual, a voxel rendered at 0.5 or above
        /// becomes true.
        /// </summary>
        [DisplayName("Threshold(%)"), Category("Mask Generation"), Browsable(true), Description("Sets how much of a single voxel that needs to be inside the structure for the voxel to be set to one in the mask.")]
        public double Threshold { get => threshold; set { if (value >= 0.0 && value <= 100.0) { threshold = value; Invalidate(); } } }
        [DisplayName("Threshold Type"), Category("Mask Generation"), Browsable(true), Description("The type of criteria used to set the resulting mask voxel to 1.")]
        public NodeImageToMask.Dividetype DivType { get => divType; set { divType = value; Invalidate(); } }
        /// <summary>
        /// Negative thicknesses are ignored.
        /// </summary>
        [DisplayName("End Cap Thickness (mm)"), Category("Structure Geometry"), Browsable(true), Description("Sets the end cap thickness of the structure.")]
        public double Ect { get => ect; set { if (value >= 0.0) { ect = value; Invalidate(); } } }

        public NodeStructProcessor() : base()
        {
            Name = "Struct Processor";
            ToolTip = "Selects and renders a structure from a RT-Struct Collection on a reference image.";
            AddOutput<Image4DBool>("Mask");
            AddOutput<Image4DFloat>("Smooth Mask");
            AddOutput<DataCollection>("Statistics");
            AddInput<Image4DFloat>("Image");
            AddInput<RTStructCollection>("Structures");
            NodeVersion = "0.1";
            StructName = "";
            CaseSensitive = false;
            DivX = 1;
            DivY = 1;
            DivZ = 1;
            NumPoints = 1000;
            ADivX = 1;
            ADivY = 1;
            ADivZ = 1;
            ANumPoints = 1000;
            // ect and threshold are set through their fields, skipping the range checks and
            // Invalidate calls of Ect and Threshold. Cond, DivType and the sampling methods keep
            // their default values.
            ect = 0.0001;
            threshold = 50.0;
        }

        public override void Evaluate()
        {
            RTStruct targetStruct = null;
            bool foundTarget = false;
            RTStructCollection structs = Inputs["Structures"].GetValue<RTStructCollection>();
            // A value such as "Liver, Lung" yields "Liver" and " Lung", which are trimmed at
            // lookup.
            string[] structnames = StructName.Split(',');

            foreach (string name in structnames)
            {
                targetStruct = structs.GetStructByName(name.Trim(), CaseSensitive, Cond);
                if (targetStruct != null)
                {
                    // Initialize with the end cap thickness runs on the object returned by Clone,
                    // not on the instance held by the input collection.
                    targetStruct = targetStruct.Clone();
                    targetStruct.Initialize(ect);
                    foundTarget = true;
                    // The first matching name in list order wins, even if later names would also
                    // match.
                    break;
                }
            }

            if (foundTarget)
            {
                Image4DFloat target = Inputs["Image"].GetValue<Image4DFloat>();

                // ssp is built from the initial settings and assp from the adaptive ones, and both
                // go to Render with the structure and reference image.
                SuperSampleParameters ssp = new SuperSampleParameters(iSampleMethod, divX, divY, divZ, numPoint);
                SuperSampleParameters assp = new SuperSampleParameters(aiSampleMethod, adivX, adivY, adivZ, anumPoint);
                Image4DFloat smoothMask = StructureHelper.Render(this, targetStruct, target, ssp, assp);
                // The mask takes its geometry from the smooth mask. Voxels are only ever set to
                // true below, so any voxel failing the test keeps the value CloneEmpty3D gave it.
                Image4DBool mask = Image4DBool.CloneEmpty3D(smoothMask);
                // For example, a Threshold of 50 becomes 0.5: with Higher, a voxel of 0.5 stays
                // unset while 0.51 becomes true, and with HigherOrEqual both become true.
                double thresholdFrac = Threshold / 100.0;

                switch (divType)
                {
                    case NodeImageToMask.Dividetype.Equals:
                        for (int i = 0; i < mask.Count; i++)
                        {
                            // This is an exact floating-point comparison, so only voxels whose
                            // coverage equals the fraction exactly are set.
                            if (smoothMask[i] == thresholdFrac)
                            {
                                mask[i] = true;
                            }
                        }
                        break;
                    case NodeImageToMask.Dividetype.Lower:
                        for (int i = 0; i < mask.Count; i++)
                        {
                            if (smoothMask[i] < thresholdFrac)
                            {
                                mask[i] = true;
                            }
                        }
                        break;
                    case NodeImageToMask.Dividetype.LowerOrEqual:
                        for (int i = 0; i < mask.Count; i++)
                        {
                            if (smoothMask[i] <= thresholdFrac)
                            {
                                mask[i] = true;
                            }
                        }
                        break;
                    case NodeImageToMask.Dividetype.Higher:
                        for (int i = 0; i < mask.Count; i++)
                        {
                            if (smoothMask[i] > thresholdFrac)
                            {
                                mask[i] = true;
                            }
                        }
                        break;
                    case NodeImageToMask.Dividetype.HigherOrEqual:
                        for (int i = 0; i < mask.Count; i++)
                        {
                            if (smoothMask[i] >= thresholdFrac)
                            {
                                mask[i] = true;
                            }
                        }
                        break;
                }

                // Statistics receive both masks, the reference image and the initialized
                // structure, so they reflect the chosen threshold.
                DataCollection stats = StructureHelper.Statistics(smoothMask, mask, target, targetStruct);

                Outputs["Mask"].SetValue(mask);
                Outputs["Smooth Mask"].SetValue(smoothMask);
                Outputs["Statistics"].SetValue(stats);
                // Outputs are marked ready only when a structure was found; otherwise the
                // exception below ends the evaluation.
                SetAllOutputsReady();
            }
            else
            {
                string availableStrings = "";
                foreach (RTStruct rts in structs.RTStructs)
                {
                    // Builds a list such as "[ Liver ][ Lung ]" from every ROIName in the
                    // collection.
                    availableStrings += "[ " + rts.ROIName + " ]";
                }
                if (structnames.Length == 1)
                {
                    throw new Exception("Cant find struct [ " + structnames[0].Trim() + " ] available structs are : " + availableStrings);
                }
                else
                {
                    string searchedNames = "[ " + structnames[0].Trim() + " ]";
                    // Several searched names are joined as "[ A ] or [ B ]" in the message.
                    for (int i = 1; i < structnames.Length; i++)
                    {
                        searchedNames += " or [ " + structnames[i].Trim() + " ]";
                    }
                    throw new Exception("Cant find structs " + searchedNames + " available structs are : " + availableStrings);
                }
            }
        }
    }
}
