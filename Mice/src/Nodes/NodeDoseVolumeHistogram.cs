/*
 * Builds dose volume histograms from a dose image and either several mask images or an RT
 * structure collection, and outputs one curve per mask, a summary table and a table of curve
 * points. Evaluate first collects the masks, rendering each structure against the dose image with
 * denser supersampling on each pass until its volume is close enough to the structure's own
 * volume. It then checks sizes, writes the table headers and the plot rows, and calls GetDVH once
 * per mask. GetDVH fills one summary row and one plot column, whose order must match the headers
 * Evaluate wrote. The property setters validate input, keep the parsed level lists sorted and
 * distinct, and invalidate the node so it is evaluated again.
 */
namespace Mice.Nodes
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Globalization;
    using System.Linq;

    using Mice.LinearAlgebra;
    using Mice.Types;
    using Mice.Utility.Dicom;

    /// <summary>
    /// The node dose volume histogram.
    /// </summary>
    internal class NodeDoseVolumeHistogram : Node
    {
        #region Fields

        // Structures

        /// <summary>
        /// The r structs.
        /// </summary>
        private bool rStructs;

        /// <summary>
        /// The m error.
        /// </summary>
        private double mError = 0.08;

        /// <summary>
        /// The m iter.
        /// </summary>
        private int mIter = 5;

        /// <summary>
        /// The use sc.
        /// </summary>
        private bool useSc;

        /// <summary>
        /// The s cond.
        /// </summary>
        private double sCond = 15;

        /// <summary>
        /// The ect.
        /// </summary>
        private double ect = 0.0001;

        // Histogram

        /// <summary>
        /// The plot name.
        /// </summary>
        private string plotName;

        /// <summary>
        /// The min dose.
        /// </summary>
        private double minDose;

        /// <summary>
        /// The max dose.
        /// </summary>
        private double maxDose;

        /// <summary>
        /// The pre dose.
        /// </summary>
        private double preDose;

        /// <summary>
        /// The bins.
        /// </summary>
        private int bins;

        /// <summary>
        /// The d levels.
        /// </summary>
        private string dLevels;

        /// <summary>
        /// The dose levels.
        /// </summary>
        private List<double> doseLevels;

        /// <summary>
        /// The v levels.
        /// </summary>
        private string vLevels;

        /// <summary>
        /// The volume levels.
        /// </summary>
        private List<double> volumeLevels;

        /// <summary>
        /// The r v levels.
        /// </summary>
        private string rVLevels;

        /// <summary>
        /// The o av.
        /// </summary>
        private bool oAV;

        /// <summary>
        /// The r volume levels.
        /// </summary>
        private List<double> rVolumeLevels;

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the r structs.
        /// </summary>
        [DisplayName("Render Structures")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("Renders all structures available in a connected RT-Struct collection, instead of connecting multiple " + "Smooth Masks, on the connected Dose input to produce DVH data.")]
        public bool RStructs
        {
            get
            {
                return this.rStructs;
            }

            // UpdateIO rebuilds the ports before invalidating, so switching this flag swaps the
            // Volume(s) input for the Structures input or back; UpdateIO adds only one of the two.
            set
            {
                this.rStructs = value;
                this.UpdateIO();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the m error.
        /// </summary>
        [DisplayName("Maximum Volume Error(%)")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("The tolerance of difference between the numeric volumes calculated directly from the RT-struct " + "polygons and the rendered Smooth Mask.")]
        public double MError
        {
            get
            {
                return this.mError;
            }

            // Values outside the open range 0 to 100 are ignored without invalidating, so the
            // previous tolerance stays. Evaluate stops refining a structure once its volume error
            // in percent is at or below this value.
            set
            {
                if (value > 0 && value < 100)
                {
                    this.mError = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the m iter.
        /// </summary>
        [DisplayName("Maximum Iterations")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("Sets the maximum number of iterations of adaptive supersumpling to reach Maximum Volume Error (%) " + "before breaking.")]
        public int MIter
        {
            get
            {
                return this.mIter;
            }

            // Accepts only 1 to 99; other values are dropped silently. Evaluate runs at most this
            // many render passes per structure, each denser than the one before.
            set
            {
                if (value > 0 && value < 100)
                {
                    this.mIter = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the use sc.
        /// </summary>
        [DisplayName("Use Error Stopping Criteria")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("If set, the automatic upsampling will stop if the volume error doesn't change between iteration.")]
        public bool UseSc
        {
            get
            {
                return this.useSc;
            }

            // Read only in Evaluate's structure loop, where it allows stopping when the error
            // changes little between passes.
            set
            {
                this.useSc = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the s cond.
        /// </summary>
        [DisplayName("Error Stopping Criteria(%)")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("If using error stopping criteria the automatic upsampling will stop if the absolute volume error " + "doesn't change by at least this much compared to the error of the previous " + "iteration.")]
        public double SCond
        {
            get
            {
                return this.sCond;
            }

            // Accepted only inside the open range 0 to 100. It is compared against the relative
            // change between the errors of consecutive passes, not against the error itself.
            set
            {
                if (value > 0 && value < 100)
                {
                    this.sCond = value;
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Gets or sets the ect.
        /// </summary>
        [DisplayName("End Cap Thickness (mm)")]
        [Category("Structures")]
        [Browsable(true)]
        [Description("Sets the end cap thickness to use when rendering structures")]
        public double Ect
        {
            get
            {
                return this.ect;
            }

            // Negative thicknesses are ignored. The value is handed to each cloned structure's
            // Initialize call before rendering.
            set
            {
                if (value >= 0)
                {
                    this.ect = value;
                    this.Invalidate();
                }
            }
        }

        // Histogram

        /// <summary>
        /// Gets or sets the plot name.
        /// </summary>
        [DisplayName("Title")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("Title of the diagram.")]
        public string PlotName
        {
            get
            {
                return this.plotName;
            }

            // Used as the curve collection title, the data collection names and the plot table
            // name.
            set
            {
                this.plotName = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the min dose.
        /// </summary>
        [DisplayName("Minimum Dose(Gy)")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("Minimum dose of the histogram.")]
        public double MinDose
        {
            get
            {
                return this.minDose;
            }

            // The new minimum must be non-negative and below the current maximum, so the order of
            // assignments matters. Invalidate runs even when the value is rejected.
            set
            {
                if (value < this.maxDose && value >= 0)
                {
                    this.minDose = value;
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the max dose.
        /// </summary>
        [DisplayName("Maximum Dose(Gy)")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("Maximum dose of the histogram.")]
        public double MaxDose
        {
            get
            {
                return this.maxDose;
            }

            // Rejected unless it is above the current minimum. With minDose 10, setting 5 keeps
            // the old maximum, and Invalidate still runs.
            set
            {
                if (value > this.minDose)
                {
                    this.maxDose = value;
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the pre dose.
        /// </summary>
        [DisplayName("Prescribed Dose(Gy)")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Set the prescribed dose. Used to calculate relative dose (needed in e.g. V90%).")]
        public double PreDose
        {
            get
            {
                return this.preDose;
            }

            // Not validated. It turns the percent volume levels into Gy; for example, 40 Gy and
            // level 90 give 36 Gy.
            set
            {
                this.preDose = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the bins.
        /// </summary>
        [DisplayName("Bins")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("Number of bins in the histogram.")]
        public int Bins
        {
            get
            {
                return this.bins;
            }

            // Zero or negative counts are ignored, which keeps the bin width (MaxDose - MinDose) /
            // Bins finite in Evaluate and GetDVH.
            set
            {
                if (value > 0)
                {
                    this.bins = value;
                }

                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the d levels.
        /// </summary>
        [DisplayName("Dose Levels")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Set the dose levels of interest to be explicitly displayed in the DVH Data output. Supplied as a " + "comma separated list, so if you want D2 and D98, write '2, 98'.")]
        public string DLevels
        {
            get
            {
                return this.dLevels;
            }

            // Parses a comma-separated list of volume percentages for the Dx columns. The value
            // must not be null, since Split runs before any check. Numbers use the invariant
            // culture, so '2.5' is one entry but '2,5' is two entries. Results are clamped to
            // 0..100.
            set
            {
                string[] splitted = value.Split(',');
                string strOut = string.Empty;
                List<double> values = new List<double>();

                // True unless the whole string is blank: a single empty piece means no levels at
                // all, rather than one level of 0.
                if (splitted.Length != 1 || splitted[0].Trim().Length != 0)
                {
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        try
                        {
                            // Blank pieces inside a longer list count as 0 here; VLevels and
                            // RVLevels reject them instead.
                            double doubleOut = splitted[i].Trim().Length == 0 ? 0 : double.Parse(splitted[i].Trim(), CultureInfo.InvariantCulture);

                            if (doubleOut < 0)
                            {
                                doubleOut = 0;
                            }

                            if (doubleOut > 100)
                            {
                                doubleOut = 100;
                            }

                            values.Add(doubleOut);
                            strOut = strOut + doubleOut.ToString(CultureInfo.InvariantCulture) + ", ";
                        }
                        catch
                        {
                            // The whole assignment is abandoned, including pieces already parsed,
                            // so the previous text, list and validity stay unchanged.
                            return;
                        }
                    }
                }

                // Strips the trailing ', ' left by the loop, so '98,2' is stored as '98, 2'.
                strOut = strOut.TrimEnd(' ');
                strOut = strOut.TrimEnd(',');
                this.dLevels = strOut;
                // The display text keeps input order and duplicates, while the column list is
                // distinct and ascending. For example, '90, 20, 10, 20' keeps that text but yields
                // columns D10, D20 and D90.
                this.doseLevels = values.Distinct().ToList();
                this.doseLevels.Sort();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the v levels.
        /// </summary>
        [DisplayName("Volume Levels(%)")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Set the volume levels of interest to be explicitly displayed in the DVH Data output. Supplied as a " + "comma separated list, so if you want V10 and V60, write '10, 60'.")]
        public string VLevels
        {
            get
            {
                return this.vLevels;
            }

            // Same parsing as DLevels, except blank entries fail to parse and drop the whole
            // assignment. There is also no upper clamp, so levels above 100% of the prescribed
            // dose are kept.
            set
            {
                string[] splitted = value.Split(',');
                string strOut = string.Empty;
                List<double> values = new List<double>();

                if (splitted.Length != 1 || splitted[0].Trim().Length != 0)
                {
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        try
                        {
                            double doubleOut = double.Parse(splitted[i].Trim(), CultureInfo.InvariantCulture);

                            if (doubleOut < 0)
                            {
                                doubleOut = 0;
                            }

                            values.Add(doubleOut);
                            strOut = strOut + doubleOut.ToString(CultureInfo.InvariantCulture) + ", ";
                        }
                        catch
                        {
                            return;
                        }
                    }
                }

                strOut = strOut.TrimEnd(' ');
                strOut = strOut.TrimEnd(',');
                this.vLevels = strOut;
                // Sorted and distinct, so Evaluate's V% headers and GetDVH's values come out in
                // the same ascending order.
                this.volumeLevels = values.Distinct().ToList();
                this.volumeLevels.Sort();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets the r v levels.
        /// </summary>
        [DisplayName("Volume Levels(Gy)")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Set the volume levels of interest to be explicitly displayed in the DVH Data output. Supplied as a " + "comma separated list, so if you want V5Gy and V10Gy, write '5, 10'.")]
        public string RVLevels
        {
            get
            {
                return this.rVLevels;
            }

            // Same rules as VLevels; here each entry is an absolute dose in Gy for a V Gy column.
            set
            {
                string[] splitted = value.Split(',');
                string strOut = string.Empty;
                List<double> values = new List<double>();

                if (splitted.Length != 1 || splitted[0].Trim().Length != 0)
                {
                    for (int i = 0; i < splitted.Length; i++)
                    {
                        try
                        {
                            double doubleOut = double.Parse(splitted[i].Trim(), CultureInfo.InvariantCulture);

                            if (doubleOut < 0)
                            {
                                doubleOut = 0;
                            }

                            values.Add(doubleOut);
                            strOut = strOut + doubleOut.ToString(CultureInfo.InvariantCulture) + ", ";
                        }
                        catch
                        {
                            return;
                        }
                    }
                }

                strOut = strOut.TrimEnd(' ');
                strOut = strOut.TrimEnd(',');
                this.rVLevels = strOut;
                this.rVolumeLevels = values.Distinct().ToList();
                this.rVolumeLevels.Sort();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Gets or sets a value indicating whether o av.
        /// </summary>
        [DisplayName("Output Absolute Volume")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Output volume in cc instead of %.")]
        public bool OAV
        {
            get
            {
                return this.oAV;
            }

            // Switches the V% and V Gy values that GetDVH writes from percent of the mask volume
            // to volume in cc. The plot outputs stay in percent.
            set
            {
                this.oAV = value;
                this.Invalidate();
            }
        }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// Initializes a new instance of the <see cref="NodeDoseVolumeHistogram"/> class.
        /// </summary>
        public NodeDoseVolumeHistogram()
        {
            this.Name = "DVH";
            this.NodeVersion = "0.1";
            this.ToolTip = "Produces the dose volume histogram for the supplied dose matrix and structure(s). The structures " +
                           "are supplied as images (i.e. Smooth Masks) to ensure that the output values are accurate. " +
                           "All statistics are weighted by the intensity of the Smooth Mask.<br><br>Any image can be " +
                           "supplied to the Structure input – it is very important that the user ensures quality of the " + 
                           "input data.";

            // Each assignment goes through the validating setters. MinDose is set while maxDose is
            // still 0, so 0 < 0 fails and the field keeps its default 0, which happens to be the
            // same value. MaxDose = 50 then passes because 50 > 0.
            this.MinDose = 0;
            this.MaxDose = 50;
            this.Bins = 100;
            this.PreDose = 40;
            this.PlotName = "DVH";
            // These go through the parsers, so the level lists are already filled and sorted to
            // 10, 20, 90 before any evaluation.
            this.DLevels = "90, 20, 10";
            this.VLevels = "90, 20, 10";
            this.RVLevels = "90, 20, 10";

            // Builds the ports for rStructs false, its default: the Dose input and the multi
            // Volume(s) input.
            this.UpdateIO();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the node inputs and outputs, depending on context.
        /// </summary>
        private void UpdateIO()
        {
            // Rebuilds the port list from scratch on each call. Evaluate reads inputs and sets
            // outputs by these exact names, so renaming one here needs the same change there.
            this.RemoveAllIO();
            this.AddInput<Image4DFloat>("Dose");
            if (!this.rStructs)
            {
                this.AddInputMulti<Image4DFloat>("Volume(s)");
            }
            else
            {
                this.AddInput<RTStructCollection>("Structures");
            }

            this.AddOutput<CurveCollection>("DVH Plot");
            this.AddOutput<DataCollection>("DVH Data");
            this.AddOutput<DataCollection>("DVH Plot Data");
            this.AddFieldInputs();
        }

        /// <summary>
        /// Defines the get volume error function
        /// </summary>
        /// <param name="image">
        /// The image.
        /// </param>
        /// <param name="structure">
        /// The structure.
        /// </param>
        /// <returns>
        /// The <see cref="double"/>.
        /// </returns>
        private double GetVolumeError(Image4DFloat image, RTStruct structure)
        {
            // Sums only positive mask values, so partial voxels count by their fraction. Both
            // volumes are divided by 1000, and the result is the difference in percent of the
            // structure's volume. Example: a mask sum of 1900 with VoxelVolume 10 gives 19, and a
            // structure Volume of 20000 gives 20, so the error is |20 - 19| / 20 * 100 = 5%.
            // Evaluate calls this only for structures with Volume above 0.
            double actualVol = 0;

            for (int i = 0; i < image.CountVolume; i++)
            {
                if (image[i] > 0)
                {
                    actualVol += image[i];
                }
            }

            actualVol = actualVol * image.VoxelVolume / 1000d;
            double volRT = structure.Volume / 1000d;

            // Equal volumes return 0 directly.
            if (Math.Abs(volRT - actualVol) > 0)
            {
                return (Math.Abs(volRT - actualVol) / volRT * 100);
            }

            return 0d;
        }

        /// <summary>
        /// Defines the evaluate.
        /// </summary>
        public override void Evaluate()
        {
            Image4DFloat doseImage = this.Inputs["Dose"].GetValue<Image4DFloat>();
            // Keyed by the rendered mask images, so Evaluate can look up each structure's final
            // error when it builds that mask's row.
            Dictionary<Image4D, double> renderErrors = new Dictionary<Image4D, double>();

            List<Image4DFloat> volumeEvalList = new List<Image4DFloat>();

            if (!this.rStructs)
            {
                // In mask mode, the connected images are used as they are, with no rendering and
                // no error values.
                volumeEvalList = this.Inputs["Volume(s)"].GetValues<Image4DFloat>();
            }
            else
            {
                RTStructCollection structures = this.Inputs["Structures"].GetValue<RTStructCollection>();

                // RT-struct names can be duplicates, but since we name all generated Smooth Masks
                // from the RT-structs by ROIName, we need to make sure we don't generate multiple
                // Smooth MAsks by the same name and ultimately overwrite them by accident.
                Dictionary<string, bool> structNames = new Dictionary<string, bool>();

                foreach (RTStruct structure in structures.RTStructs)
                {
                    // Names are compared lower-cased and trimmed, so 'Lung ' and 'lung' count as
                    // one name. Later duplicates are skipped without a log entry.
                    if (!structNames.ContainsKey(structure.ROIName.ToLower().Trim()))
                    {
                        structNames.Add(structure.ROIName.ToLower().Trim(), true);
                        Image4DFloat currentVol = null;
                        bool successful = true;

                        double lastError = 0;

                        // Initialize runs on the object returned by Clone, not on the structure
                        // held by the input collection.
                        RTStruct currStruc = structure.Clone();

                        currStruc.Initialize(this.ect);

                        // Structures with no volume after Initialize are logged and left out
                        // entirely, so they get no curve, row or plot column.
                        if (currStruc.Volume > 0)
                        {
                            // Structure size in dose voxels, which picks the sampling tier. For
                            // example, a Volume of 5000 on voxels of 125 gives 40, the densest
                            // tier.
                            double dVolVox = currStruc.Volume / doseImage.VoxelVolume;
                            SuperSampleParameters sampleParam = null;
                            SuperSampleParameters sampleParamRandom = null;
                            // Starts at double.MaxValue, so the stopping test on the first pass
                            // yields a huge iterDiff and never stops.
                            double lastIterError = double.MaxValue;

                            // Each pass renders at a higher density. Below 100 voxels, pass 1
                            // passes 4, 4, 4 to the Grid parameters and 3000 to the Random one,
                            // and pass 2 passes 8, 8, 8 and 6000. Larger structures use smaller
                            // steps. Those of 45000 voxels or more use method None on pass 1 and
                            // then grids of currIter - 1.
                            for (int currIter = 1; currIter <= this.mIter; currIter++)
                            {
                                if (dVolVox < 100)
                                {
                                    sampleParam = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, currIter * 4, currIter * 4, currIter * 4, 1000);
                                    sampleParamRandom = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, currIter * 3000);
                                }
                                else if (dVolVox >= 100 && dVolVox < 10000)
                                {
                                    sampleParam = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, currIter * 2, currIter * 2, currIter * 2, 1000);
                                    sampleParamRandom = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, currIter * 1000);
                                }
                                else if (dVolVox < 45000)
                                {
                                    sampleParam = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, currIter, currIter, currIter, 1000);
                                    sampleParamRandom = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, currIter * 1000);
                                }
                                else 
                                {
                                    if (currIter == 1)
                                    {
                                        sampleParam = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.None, currIter, currIter, currIter, 1000);
                                        sampleParamRandom = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.None, 1, 1, 1, currIter * 1000);
                                    }
                                    else
                                    {
                                        sampleParam = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Grid, currIter - 1, currIter - 1, currIter - 1, 1000);
                                        sampleParamRandom = new SuperSampleParameters(SuperSampleParameters.SuperSampleMethod.Random, 1, 1, 1, (currIter - 1) * 1000);
                                    }
                                }

                                // Render receives the dose image, and the size check after the
                                // loop requires the result to match it. Only the mask from the
                                // last pass run is kept.
                                currentVol = StructureHelper.Render(this, currStruc, doseImage, sampleParam, sampleParamRandom);

                                // On abort, Evaluate returns without setting any outputs or
                                // marking them ready.
                                if (this.Aborting)
                                {
                                    return;
                                }

                                lastError = this.GetVolumeError(currentVol, currStruc);

                                // Refining stops as soon as the error is within tolerance. Here
                                // successful is set false to record that a stopping condition was
                                // met.
                                if (lastError <= this.mError)
                                {
                                    this.Log(@"Rendered structure '" + structure.ROIName.Trim() + "' in " + currIter + @" iterations, volume error: " + lastError + @" %");
                                    successful = false;
                                    break;
                                }

                                // iterDiff is the relative change between the previous and current
                                // error. For example, 10% then 9% gives |10 / 9 * 100 - 100| ≈
                                // 11.1, which is within the default 15 and stops the loop.
                                // lastIterError only advances on passes where this test runs.
                                if (this.useSc && lastError > 0)
                                {
                                    double iterDiff = Math.Abs((lastIterError / lastError * 100) - 100);

                                    if (iterDiff <= this.SCond)
                                    {
                                        this.Log(@"Rendered structure '" + structure.ROIName.Trim() + "' in " + currIter + @" iterations, volume error: " + lastError + @"%, iteration diff: " + iterDiff.ToString("0.00") + "%");
                                        successful = false;
                                        break;
                                    }

                                    lastIterError = lastError;
                                }
                            }

                            // successful stays true only when every pass ran without meeting a
                            // stopping condition. That case is logged, and the last mask is used
                            // either way.
                            if (!successful)
                            {
                                volumeEvalList.Add(currentVol);
                            }
                            else
                            {
                                this.Log(@"Could not achieve requested quality for structure '" + structure.ROIName.Trim() + @"' in " + this.mIter + @" iterations, volume error: " + lastError + @" %");
                                volumeEvalList.Add(currentVol);
                            }

                            // Stores the final pass's error, which becomes this mask's Volume
                            // Error(%) value in GetDVH.
                            renderErrors.Add(currentVol, lastError);
                        }
                        else
                        {
                            this.Log(@"Skipping structure '" + structure.ROIName.Trim() + @"', volume: 0");
                        }
                    }
                }
            }

            // Every mask must match the dose image's matrix, since GetDVH reads dose and mask with
            // the same flat index.
            if (!doseImage.IsSizeCompatible4D(volumeEvalList))
            {
                throw new Exception("One or more volume images are not of compatible size with the dose image, the matrix sizes need to be the same for all images. Try using resample filter or render the structures in the same space as the dose image.");
            }

            CurveCollection diagram = new CurveCollection(this.plotName, "Dose[Gy]", "Relative Volume[%]");
            DataCollection dataCollection = new DataCollection();
            dataCollection.Name = this.plotName;
            DataCollection plotCollection = new DataCollection();
            plotCollection.Name = "Plots " + this.plotName;

            // headerDataA is the summary table layout. GetDVH appends values in exactly this
            // order: twelve fixed columns, the optional error, then the D, V% and V Gy levels. Any
            // column added here needs a matching value there.
            List<string> headerDataA = new List<string>();
            // headerDataB is the plot table layout: a dose column, then one column per mask, named
            // after the image.
            List<string> headerDataB = new List<string>();
            headerDataA.Add("Patient ID");
            headerDataA.Add("Patient Name");
            headerDataA.Add("Series Date");
            headerDataA.Add("DVH Min Dose(Gy)");
            headerDataA.Add("DVH Max Dose(Gy)");
            headerDataA.Add("DVH Prescribed Dose(Gy)");
            headerDataA.Add("Dose Image");
            headerDataA.Add("Volume Image");
            headerDataA.Add("Volume(cm3)");
            headerDataA.Add("DMax");
            headerDataA.Add("DMin");
            headerDataA.Add("DMean");

            if (this.rStructs)
            {
                headerDataA.Add("Volume Error(%)");
            }

            headerDataB.Add("Dose Level(Gy)");

            double mD = this.MaxDose;
            double miD = this.MinDose;
            double nrBins = this.bins;
            // The bin width, which is (50 - 0) / 100 = 0.5 Gy with the defaults. GetDVH recomputes
            // the same width from the same values.
            double binSize = (mD - miD) / (double)nrBins;
            string currFit = this.OAV ? " (cc)" : "";

            foreach (double d in this.doseLevels)
            {
                headerDataA.Add(@"D" + d);
            }

            foreach (double d in this.volumeLevels)
            {
                // The header also shows the absolute dose: V90 with PreDose 40 reads 'V90 % (36
                // Gy)'.
                headerDataA.Add("V" + d + " % (" + (this.PreDose * (d / 100d)) + " Gy)" + currFit);
            }

            foreach (double d in this.rVolumeLevels)
            {
                headerDataA.Add("V" + d + @" Gy" + currFit);
            }

            // Template row with a first cell for dose and one empty cell per mask; GetDVH later
            // fills each mask's cell by column name.
            List<string> csvDataHeaderImage = new List<string>() { string.Empty };

            foreach (Image4DFloat image in volumeEvalList)
            {
                headerDataB.Add(image.Name);
                csvDataHeaderImage.Add(string.Empty);
            }

            dataCollection.NewDataTable(this.Name, headerDataA);
            plotCollection.NewDataTable(this.plotName, headerDataB);

            string[] dataImgLine = csvDataHeaderImage.ToArray();
            // Row 0 is dose 0, matching the (0, 100) point that GetDVH puts first. Rows 1 to bins
            // follow at miD + j * binSize, so the defaults give 0, 0.5, ... 50: bins + 1 rows, one
            // per curve point.
            dataImgLine[0] = @"0";
            plotCollection.AddRow(dataImgLine);

            for (int j = 1; j <= nrBins; j++)
            {
                double dose = miD + (j * binSize);
                dataImgLine[0] = dose.ToString(CultureInfo.InvariantCulture);
                plotCollection.AddRow(dataImgLine);
            }

            // One progress step per bin for each mask, matching GetDVH's single ProgressStep call
            // per bin.
            this.SetMaxProgressSteps(volumeEvalList.Count * this.bins);

            foreach (Image4DFloat volumeImage in volumeEvalList)
            {
                // Masks from structures carry their render error. Plain mask inputs pass 0, which
                // GetDVH does not write, since the error column exists only for structures.
                if (this.rStructs)
                {
                    diagram.Curves.Add(this.GetDVH(doseImage, volumeImage, this.maxDose, this.minDose, this.PreDose, this.bins, dataCollection, plotCollection, renderErrors[volumeImage]));
                }
                else
                {
                    diagram.Curves.Add(this.GetDVH(doseImage, volumeImage, this.maxDose, this.minDose, this.PreDose, this.bins, dataCollection, plotCollection, 0));
                }
            }

            this.Outputs["DVH Plot"].SetValue(diagram);
            this.Outputs["DVH Data"].SetValue(dataCollection);
            this.Outputs["DVH Plot Data"].SetValue(plotCollection);

            // Outputs are marked ready only after all three values are set.
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Defines the GetDVH function
        /// </summary>
        /// <param name="doseImage">
        /// The doseImage.
        /// </param>
        /// <param name="volumeImage">
        /// The volumeImage.
        /// </param>
        /// <param name="maDose">
        /// The maDose.
        /// </param>
        /// <param name="miDose">
        /// The miDose.
        /// </param>
        /// <param name="pDose">
        /// The pDose.
        /// </param>
        /// <param name="numOfBins">
        /// The numOfBins.
        /// </param>
        /// <param name="dataCollection">
        /// The dataCollection.
        /// </param>
        /// <param name="plotDataCollection">
        /// The plotDataCollection.
        /// </param>
        /// <param name="volError">
        /// The volError.
        /// </param>
        /// <returns>
        /// The <see cref="Curve"/>.
        /// </returns>
        private Curve GetDVH(Image4DFloat doseImage, Image4DFloat volumeImage, double maDose, double miDose, double pDose, int numOfBins, DataCollection dataCollection, DataCollection plotDataCollection, double volError)
        {
            doseImage.CloneEmpty();

            double actualVol = 0;
            // The voxel volume comes from the mask's voxel sizes, not from the dose image's.
            double voxelVolume = volumeImage.VoxelSizeX * volumeImage.VoxelSizeY * volumeImage.VoxelSizeZ;
            Dictionary<int, float> doseValues = new Dictionary<int, float>();
            double meanDose = 0;
            double minDose = double.MaxValue;
            double maxDose = double.MinValue;
            double cnt = 0;

            // Only voxels with a positive mask value count. Volume is weighted by the mask value,
            // but min, max and mean dose are plain over those voxels. So a voxel at mask 0.1
            // weighs as much in DMean as one at mask 1.
            for (int i = 0; i < volumeImage.Count; i++)
            {
                if (volumeImage[i] > 0)
                {
                    cnt++;
                    actualVol += voxelVolume * volumeImage[i];
                    meanDose += doseImage[i];
                    doseValues.Add(i, doseImage[i]);

                    if (doseImage[i] < minDose)
                    {
                        minDose = doseImage[i];
                    }

                    if (doseImage[i] > maxDose)
                    {
                        maxDose = doseImage[i];
                    }
                }
            }

            // With no positive mask voxel, cnt stays 0, min and max keep their starting extremes,
            // and actualVol is 0. Each DVH point later becomes 0 / 0, which is NaN.
            if (cnt > 0)
            {
                meanDose /= cnt;
            }

            // Voxel indices ordered by dose, highest first, which lets the bin loop stop at the
            // first voxel below each threshold.
            List<int> doseValIndex = doseValues.OrderByDescending(kp => kp.Value).Select(kp => kp.Key).ToList();

            Curve retVal = new Curve(volumeImage.Name);

            List<string> dataImage = new List<string>() { doseImage.Metadata.PatientID, doseImage.Metadata.PatientName, doseImage.Metadata.SeriesDate, miDose.ToString(CultureInfo.InvariantCulture), maDose.ToString(CultureInfo.InvariantCulture), pDose.ToString(CultureInfo.InvariantCulture), doseImage.Name, volumeImage.Name, (actualVol / 1000d).ToString(CultureInfo.InvariantCulture), maxDose.ToString(CultureInfo.InvariantCulture), minDose.ToString(CultureInfo.InvariantCulture), meanDose.ToString(CultureInfo.InvariantCulture) };

            if (this.rStructs)
            {
                dataImage.Add(volError.ToString(CultureInfo.InvariantCulture));
            }

            // The same bin width as Evaluate's plot rows, so the points line up with those rows.
            double range = (maDose - miDose) / numOfBins;

            List<Vector2> dvhPoints = new List<Vector2>();

            int len = doseValIndex.Count;

            // Thresholds rise with binIdx, so a voxel below the current threshold is below all
            // later ones too. That is why len shrinks to j + 1. Example with sorted doses 12, 8,
            // 3: threshold 5 sums 12 and 8, stops at 3 and sets len to 3. Threshold 10 then sums
            // 12, stops at 8 and sets len to 2.
            for (int binIdx = 1; binIdx <= numOfBins; binIdx++)
            {
                double doseStep = miDose + (binIdx * range);
                double total = 0;

                for (int j = 0; j < len; j++)
                {
                    if (doseImage[doseValIndex[j]] >= doseStep)
                    {
                        total += voxelVolume * volumeImage[doseValIndex[j]];
                    }
                    else
                    {
                        len = j + 1;
                        break;
                    }
                }

                // The cumulative mask-weighted volume receiving at least doseStep, in percent; it
                // never rises as the dose increases.
                total /= actualVol;
                dvhPoints.Add(new Vector2(doseStep, total * 100d));
                this.ProgressStep();
            }

            // Every curve starts at 100% volume at dose 0, whatever MinDose is, giving bins + 1
            // points.
            dvhPoints.Insert(0, new Vector2(0d, 100d));

            // Dx is the dose where the curve drops through val% volume. The checks run in order:
            // an exact hit followed by a drop, then a strict crossing interpolated on the segment,
            // then, for D0, the first point at 0%. Example: points (10, 95) and (10.5, 85) give
            // D90 = 10 + 0.5 * (95 - 90) / (95 - 85) = 10.25.
            foreach (double val in this.doseLevels)
            {
                bool handled = false;
                bool zeroDose = val == 0;

                for (int i = 1; i < dvhPoints.Count; i++)
                {
                    if (dvhPoints[i - 1][1] == val && dvhPoints[i][1] < val)
                    {
                        dataImage.Add(dvhPoints[i - 1][0].ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }

                    if (dvhPoints[i - 1][1] > val && dvhPoints[i][1] < val)
                    {
                        Line2 barLine = new Line2(dvhPoints[i - 1], dvhPoints[i]);
                        // A horizontal line at val that reaches past both ends of the dose range.
                        // If Intersects reports no point, the loop ends and the level falls
                        // through to the checks after it.
                        Line2 osLine = new Line2(new Vector2(-1, val), new Vector2(maDose + 1, val));

                        if (!barLine.Intersects(osLine, out Vector2 point))
                        {
                            break;
                        }

                        dataImage.Add(point[0].ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }

                    if (zeroDose && dvhPoints[i][1] == 0d)
                    {
                        dataImage.Add(dvhPoints[i][0].ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }
                }

                // Covers a curve that ends at exactly val without dropping below it by the last
                // bin.
                if (!handled && dvhPoints[dvhPoints.Count - 1][1] == val)
                {
                    dataImage.Add(dvhPoints[dvhPoints.Count - 1][0].ToString(CultureInfo.InvariantCulture));
                    handled = true;
                }

                if (!handled)
                {
                    // No crossing was found, for example a level above the curve's starting 100%
                    // volume.
                    dataImage.Add("NA");
                }
            }

            // Vx% is the volume at PreDose * val / 100, for example 36 Gy for V90 with PreDose 40.
            // An exact dose match at index 1 or later is taken directly; otherwise the two points
            // around the dose are interpolated. Doses outside the curve's range, including exactly
            // 0, give 'NA'.
            foreach (double val in this.volumeLevels)
            {
                double doseStep = pDose * (val / 100d);
                bool handled = false;

                for (int i = 1; i < dvhPoints.Count; i++)
                {
                    if (dvhPoints[i][0] == doseStep)
                    {
                        if (!this.OAV)
                        {
                            dataImage.Add(dvhPoints[i][1].ToString(CultureInfo.InvariantCulture));
                            handled = true;
                            break;
                        }

                        // Absolute mode multiplies the mask volume / 1000, as in the Volume(cm3)
                        // column, by the fraction. For example, 20 at 45% gives 9.
                        dataImage.Add(((actualVol / 1000d) * (dvhPoints[i][1] / 100d)).ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }

                    if (dvhPoints[i - 1][0] < doseStep && dvhPoints[i][0] > doseStep)
                    {
                        Line2 barLine = new Line2(dvhPoints[i - 1], dvhPoints[i]);
                        // A vertical line at the target dose that spans past 0..100%, intersected
                        // with the segment to read the volume there.
                        Line2 osLine = new Line2(new Vector2(doseStep, -1), new Vector2(doseStep, 101));

                        if (!barLine.Intersects(osLine, out Vector2 point))
                        {
                            break;
                        }

                        double data = this.OAV ? (actualVol / 1000d) * (point[1] / 100d) : point[1];
                        dataImage.Add(data.ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }
                }

                if (!handled)
                {
                    dataImage.Add("NA");
                }
            }

            // V Gy uses the same lookup as the percent levels, with val used directly as the dose.
            foreach (double val in this.rVolumeLevels)
            {
                bool handled = false;

                for (int i = 1; i < dvhPoints.Count; i++)
                {
                    if (dvhPoints[i][0] == val)
                    {
                        if (!this.OAV)
                        {
                            dataImage.Add(dvhPoints[i][1].ToString(CultureInfo.InvariantCulture));
                            handled = true;
                            break;
                        }

                        dataImage.Add(((actualVol / 1000d) * (dvhPoints[i][1] / 100d)).ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }

                    if (dvhPoints[i - 1][0] < val && dvhPoints[i][0] > val)
                    {
                        Line2 barLine = new Line2(dvhPoints[i - 1], dvhPoints[i]);
                        Line2 osLine = new Line2(new Vector2(val, -1), new Vector2(val, 101));

                        if (!barLine.Intersects(osLine, out Vector2 point))
                        {
                            break;
                        }

                        double data = this.OAV ? (actualVol / 1000d) * (point[1] / 100d) : point[1];
                        dataImage.Add(data.ToString(CultureInfo.InvariantCulture));
                        handled = true;
                        break;
                    }
                }

                if (!handled)
                {
                    dataImage.Add("NA");
                }
            }

            // dvhPoints holds bins + 1 points, the same count as the rows Evaluate added to the
            // plot table, so row k gets point k. The stored value is always percent, even with OAV
            // set.
            int k = 0;

            foreach (Vector2 point2 in dvhPoints)
            {
                retVal.AddPoint(point2[0], point2[1]);
                plotDataCollection.Data.Rows[k][volumeImage.Name] = point2[1].ToString(CultureInfo.InvariantCulture);
                k++;
            }

            // Appends to the table Evaluate created under this.Name; dataImage must hold one entry
            // per header in headerDataA.
            dataCollection.AddRow(this.Name, dataImage.ToArray());

            return retVal;
        }

        #endregion
    }
}
