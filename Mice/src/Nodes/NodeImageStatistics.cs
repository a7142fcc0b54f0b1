/*
 * Computes descriptive statistics of one or more 4D float images, optionally restricted to boolean
 * masks, and returns them as a single table in a DataCollection. The constructor registers the
 * inputs, the output and the default options. Evaluate reads the connected images and masks and
 * passes them to BasicStats, which builds the header row from the enabled options and then calls
 * AddRow once per image. AddRow gathers, for each mask and each requested frame and/or slice, the
 * voxel values to summarise, then computes the enabled statistics on each group and appends a row
 * whose columns follow the header order. The option properties share the fields read during
 * evaluation, and PCS parses its text into the sorted percentile list used by both the headers and
 * the rows.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Mice.Nodes
{
    /// <summary>
    /// Options are plain fields behind property-grid properties, and every setter calls Invalidate
    /// after storing the new value.
    /// </summary>
    internal class NodeImageStatistics : Nodes.Node
    {
        #region ' Attributes '


        /// <summary>
        /// Besides naming exports, this value is copied into the DataCollection's Name in
        /// BasicStats.
        /// </summary>
        private string tag;
        /// <summary>
        /// calcFramewise and calcSlicewise together choose how AddRow splits each image: per frame,
        /// per slice, per frame and slice, or the whole image as one group.
        /// </summary>
        private bool calcFramewise;
        private bool calcSlicewise;
        /// <summary>
        /// When true, groups with no selected voxels produce no row at all; when false they produce
        /// a row of zeros of the full header width.
        /// </summary>
        private bool skipEmpty;

        /// <summary>
        /// Each flag adds its columns to the header and its values to every row; cSkewness adds two
        /// columns and cKurtosis adds three.
        /// </summary>
        private bool cMean;
        private bool cMax;
        private bool cMin;
        private bool cSD;
        private bool cVol;
        private bool cMedian;
        private bool cKurtosis;
        private bool cSkewness;

        /// <summary>
        /// When true, one percentile column is added for each entry of pcsList.
        /// </summary>
        private bool calcP;
        /// <summary>
        /// Normalised text of the percentile list as written by the PCS setter, kept in the order
        /// typed and including duplicates.
        /// </summary>
        private string pcs;

        /// <summary>
        /// Sorted, duplicate-free percentiles in 1..99, filled from the constructor through PCS, so
        /// it is not null afterwards; AddRow passes it to Image4DFloat.Median whenever the median
        /// is enabled.
        /// </summary>
        List<int> pcsList;
        #endregion

        #region ' Properties '


        [DisplayName("Tag")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The name of the data. If you export the data to .xls or .csv, this will be used as the file name.")]
        public string Tag
        {
            get { return tag; }
            // Setting Tag clears nothing itself; Invalidate is called after every store, even when
            // the value is unchanged.
            set { tag = value; Invalidate(); }
        }


        [DisplayName("Calculate Framewise")]
        [Category("Node")]
        [Browsable(true)]
        [Description("If set to true, the statistics will be calculated for each time frame in the dataset.")]
        public bool CalcFramewise
        {
            get { return calcFramewise; }
            set { calcFramewise = value; Invalidate(); }
        }

        [DisplayName("Calculate Slicewise")]
        [Category("Node")]
        [Browsable(true)]
        [Description("If set to true, the statistics will be calculated for each slice in the dataset.")]
        public bool CalcSlicewise
        {
            get { return calcSlicewise; }
            set { calcSlicewise = value; Invalidate(); }
        }

        [DisplayName("Skip Empty")]
        [Category("Node")]
        [Browsable(true)]
        [Description("If set to true, the statistics will not be calculated for empty masks. if set to false they will return zeros.")]
        public bool SkipEmpty
        {
            get { return skipEmpty; }
            set { skipEmpty = value; Invalidate(); }
        }


        [DisplayName("Mean")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the mean voxel value of the image, or region of the image defined by the mask.")]
        public bool CMean
        {
            get { return cMean; }
            set { cMean = value; Invalidate(); }
        }

        [DisplayName("Max")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the maximum voxel value of the image, or region of the image defined by the mask.")]
        public bool CMax
        {
            get { return cMax; }
            set { cMax = value; Invalidate(); }
        }

        [DisplayName("Min")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the minimum voxel value of the image, or region of the image defined by the mask.")]
        public bool CMin
        {
            get { return cMin; }
            set { cMin = value; Invalidate(); }
        }

        [DisplayName("Standard Deviation")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the standard deviation of voxel values of the image, or region of the image defined by the mask.")]
        public bool CSD
        {
            get { return cSD; }
            set { cSD = value; Invalidate(); }
        }

        [DisplayName("Volume")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the volume of the image, or region of the image defined by the mask.")]
        public bool CVol
        {
            get { return cVol; }
            set { cVol = value; Invalidate(); }
        }

        [DisplayName("Median")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the median voxel value of the image, or region of the image defined by the mask.")]
        public bool CMedian
        {
            get { return cMedian; }
            set { cMedian = value; Invalidate(); }
        }

        [DisplayName("Kurtosis")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the kurtosis of voxel values of the image, or region of the image defined by the mask.")]
        public bool CKurtosis
        {
            get { return cKurtosis; }
            set { cKurtosis = value; Invalidate(); }
        }

        [DisplayName("Skewness")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the skewness of voxel values of the image, or region of the image defined by the mask.")]
        public bool CSkewness
        {
            get { return cSkewness; }
            set { cSkewness = value; Invalidate(); }
        }

        [DisplayName("Calculate Percentiles")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("Calculate the percentiles (defined below) of the image, or region of the image defined by the mask.")]
        public bool CalcP
        {
            get { return calcP; }
            set { calcP = value; Invalidate(); }
        }


        [DisplayName("Percentiles")]
        [Category("Statistics")]
        [Browsable(true)]
        [Description("The percentiles to calculate if the 'Calculate percentiles' option is true.")]
        public string PCS
        {
            get { return pcs; }
            set
            {
                // Items are split on commas only, so "5 25" without a comma is a single item that
                // int.Parse rejects.
                string[] splitted = value.Split(',');
                string newString = "";
                List<int> newList = new List<int>();

                // A blank or whitespace-only string yields an empty list and empty text instead of
                // one clamped entry.
                if (!(splitted.Length == 1 && splitted[0].Trim().Length == 0))
                {
                    foreach (string s in splitted)
                    {
                        try
                        {
                            int temp;
                            // An empty item between two commas becomes 0 and is then raised to 1
                            // by the clamp below.
                            if (s.Trim().Length == 0)
                                temp = 0;
                            else
                                temp = int.Parse(s.Trim());

                            // Values are clamped to 1..99, so "0, 150, 25, 25" produces the text
                            // "1, 99, 25, 25" and, after the dedupe below, the list 1, 25, 99.
                            if (temp < 1)
                                temp = 1;

                            if (temp > 99)
                                temp = 99;

                            newList.Add(temp);
                            newString += (temp).ToString() + ", ";
                        }
                        catch
                        {
                            // Any item that int.Parse rejects abandons the whole assignment,
                            // leaving pcs and pcsList unchanged and skipping Invalidate.
                            return;
                        }
                    }
                }
                // Strips the trailing ", " left by the loop; the space must be trimmed first so
                // that the comma becomes the last character for the second trim.
                newString = newString.TrimEnd(' ');
                newString = newString.TrimEnd(',');

                pcs = newString;
                // Duplicates are removed and the list is sorted only here, so both the header and
                // the row percentile columns come out in ascending order.
                pcsList = newList.Distinct().ToList();
                pcsList.Sort();
                Invalidate();
            }
        }
        #endregion

        #region ' Methods '


        /// <summary>
        /// Registers one output and two multi-inputs; the mask input is optional, which lets
        /// Evaluate run with no masks connected.
        /// </summary>
        public NodeImageStatistics()
        {
            Name = "Statistics";
            Description = "Descriptive";
            NodeVersion = "0.1";

            ToolTip = "Calculate statistical properties of an image, or a region in an image defined by a mask.";

            AddOutput<DataCollection>("Output");

            AddInputMulti<Image4DFloat>("Input");
            AddInputOptionalMulti<Image4DBool>("Masks");

            Tag = "Image Statistics";

            // These defaults are assigned to the fields directly rather than through the
            // properties, so no Invalidate call is made; median, skewness, kurtosis and
            // percentiles start disabled.
            cMean = true;
            cMax = true;
            cMin = true;
            cSD = true;
            cVol = true;


            // Assigned through the property so that the text is parsed and pcsList is filled
            // before any evaluation.
            PCS = "5, 25, 75, 95";
        }


        public override void Evaluate()
        {   
            // All connected images are read as one list, and each one becomes its own set of rows.
            var input = Inputs["Input"].GetValues<Image4DFloat>();
            var masks = new List<Image4DBool>();
            
            // Masks are read only when something is connected; otherwise the list stays empty, and
            // AddRow then uses whole images.
            if (Inputs["Masks"].HasConnectedNodes())
                masks = Inputs["Masks"].GetValues<Image4DBool>();

            // The output value is set before SetAllOutputsReady is called.
            Outputs["Output"].SetValue(BasicStats(input, masks));

            SetAllOutputsReady();
        }
 

        /// <summary>
        /// Builds the header row from the enabled flags, creates the single table, sets the
        /// progress range, then appends rows image by image via AddRow. The columns added here must
        /// stay in the same order as the values AddRow writes.
        /// </summary>
        DataCollection BasicStats(List<Image4DFloat> input, List<Image4DBool> masks)
        {
            DataCollection result = new DataCollection();
            result.Name = Tag;

            List<string> headers = new List<string>();
            // Only the table name depends on maskUsed; AddRow checks masks.Count itself.
            bool maskUsed = masks.Count > 0;

            int stepsPerImage = 0;

            #region ' Headers '
            // These seven identifying columns are filled in AddRow from the image metadata and
            // from each group's key.
            headers.Add("Patient ID");
            headers.Add("Patient Name");
            headers.Add("Series Date");
            headers.Add("Image Name");
            headers.Add("Mask Name");
            headers.Add("Time Frame");
            headers.Add("Slice");

            if (cMean)
            {
                headers.Add("Mean");
                stepsPerImage++;

            }
            if (cMax)
            {
                headers.Add("Max");
                stepsPerImage++;

            }
            if (cMin)
            {
                headers.Add("Min");
                stepsPerImage++;

            }
            if (cSD)
            {
                headers.Add("Standard Deviation");
                stepsPerImage++;

            }
            if (cVol)
            {
                headers.Add("Volume cc");
                stepsPerImage++;

            }
            if (cMedian)
            {
                headers.Add("Median");
                stepsPerImage++;

            }
            if (cSkewness)
            {
                headers.Add("Skewness (Fisher-Pearson)");
                stepsPerImage++;

            }
            // The adjusted skewness column shares the skewness flag and is computed in the same
            // AddRow step as plain skewness.
            if (cSkewness)
                headers.Add("Skewness (Adjusted Fisher-Pearson)");
            if (cKurtosis)
            {
                headers.Add("Kurtosis");
                stepsPerImage++;

            }
            if (cKurtosis)
            {
                headers.Add("Kurtosis Unbiased");
                stepsPerImage++;

            }
            // Excess kurtosis is the third kurtosis column and is derived from the plain kurtosis
            // value in AddRow.
            if (cKurtosis)
                headers.Add("Excess Kurtosis");

            // One column per entry of pcsList; if the list is empty, no percentile columns are
            // added.
            if (CalcP)
            {
                foreach(int pc in pcsList)
                    headers.Add(pc.ToString() + "% Percentile");

            }

            // With masks, the table name lists them: masks A and B give "Image Statistics A, B",
            // and the Substring drops the final ", ".
            string tableName;
            if (!maskUsed)
                tableName = "Image Statistics";
            else
            {
                tableName = "Image Statistics ";

                foreach (Image4DBool m in masks)
                    tableName += m.Name + ", ";

                tableName = tableName.Substring(0, tableName.Length - 2);
            }

            result.NewDataTable(tableName, headers);
            #endregion

            // The range is the number of images times stepsPerImage; AddRow calls ProgressStep
            // once for each calculation group it runs on each voxel group.
            SetMaxProgressSteps(input.Count * stepsPerImage);
            // Statistics Calculation


            foreach (Image4DFloat im in input)
                AddRow(result, im, masks);

            return result;
        }

        /// <summary>
        /// Collects the voxel groups of one image into takenVoxelsFrom, then turns each group into
        /// one table row. Keys are {mask name or "Not Used", 1-based frame or "-", 1-based slice or
        /// "-"}; string arrays compare by reference, so every Add uses a fresh key and equal labels
        /// never clash.
        /// </summary>
        private void AddRow(DataCollection result, Image4DFloat sourceImage, List<Image4DBool> masks)
        {
            var takenVoxelsFrom = new Dictionary<string[], float[]>();

            #region " Mask Selection "
            // Without masks, every voxel of the chosen frame and/or slice counts; with SizeT 3 and
            // SizeZ 10, frame- and slice-wise splitting yields 30 groups.
            if (masks.Count == 0)
            {
                if (CalcFramewise)
                {
                    for (int i = 0; i < sourceImage.SizeT; i++)
                    {
                        if (CalcSlicewise)

                        {
                            for (int j = 0; j < sourceImage.SizeZ; j++)
                            {
                                // Frame i + 1 is extracted first and then its XY slice j + 1; each
                                // helper is given the same value as its first and last index, and
                                // these indices are 1-based, matching the row labels.
                                takenVoxelsFrom.Add(new string[] { "Not Used", (i + 1).ToString(), (j + 1).ToString() },
                                    NodeExtractSlices.GetSlice(NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1), Image4D.ImagePlane.XY, j + 1, j + 1).GetArray());
                            }
                        }
                        else
                        {
                            takenVoxelsFrom.Add(new string[] { "Not Used", (i + 1).ToString(), "-" },
                                    NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1).GetArray());
                        }
                    }
                }
                else
                {
                    if (CalcSlicewise)
                    {
                        for (int j = 0; j < sourceImage.SizeZ; j++)
                        {
                            takenVoxelsFrom.Add(new string[] { "Not Used", "-", (j + 1).ToString() },
                                NodeExtractSlices.GetSlice(sourceImage, Image4D.ImagePlane.XY, j + 1, j + 1).GetArray());
                        }
                    }
                    else
                    {
                        takenVoxelsFrom.Add(new string[] { "Not Used", "-", "-" }, sourceImage.GetArray());
                    }
                }
            }

            // Each mask produces its own set of groups, so the rows for all masks of one image are
            // appended together.
            for (int m = 0; m < masks.Count; m++)
            {
                Image4DBool iMask = masks[m];

                //check dims
                if (!sourceImage.IsSizeCompatible3D(iMask))
                {
                    // Any mask that fails the 3D size check stops the whole evaluation with this
                    // exception.
                    throw new Exception("Mask '" + iMask.Name + "' is not compatible with image: " + sourceImage.Name);
                }

                if (CalcFramewise)
                {
                    for (int i = 0; i < sourceImage.SizeT; i++)
                    {
                        if (CalcSlicewise)

                        {
                            for (int j = 0; j < sourceImage.SizeZ; j++)
                            {
                                // A mask with the same frame count as the image is matched frame
                                // by frame; otherwise its first frame is applied to every image
                                // frame.
                                if (iMask.SizeT == sourceImage.SizeT)
                                {
                                    takenVoxelsFrom.Add(new string[] { iMask.Name, (i + 1).ToString(), (j + 1).ToString() },
                                        Image4DFloat.GetMaskedVoxels(
                                            NodeExtractSlices.GetSlice(NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1), Image4D.ImagePlane.XY, j + 1, j + 1),
                                            NodeExtractSlices.GetSlice(NodeExtractFrames.ExtractFrames(iMask, i + 1, i + 1), Image4D.ImagePlane.XY, j + 1, j + 1)));
                                }
                                else
                                {
                                    takenVoxelsFrom.Add(new string[] { iMask.Name, (i + 1).ToString(), (j + 1).ToString() },
                                        Image4DFloat.GetMaskedVoxels(
                                            NodeExtractSlices.GetSlice(NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1), Image4D.ImagePlane.XY, j + 1, j + 1),
                                            NodeExtractSlices.GetSlice(NodeExtractFrames.ExtractFrames(iMask, 1, 1), Image4D.ImagePlane.XY, j + 1, j + 1)));
                                }
                            }
                        }
                        else
                        {

                            // This is the same frame-matching rule as above, applied to whole
                            // frames instead of single slices.
                            if (iMask.SizeT == sourceImage.SizeT)
                            {
                                takenVoxelsFrom.Add(new string[] { iMask.Name, (i + 1).ToString(), "-" },
                                        Image4DFloat.GetMaskedVoxels(
                                            NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1),
                                            NodeExtractFrames.ExtractFrames(iMask, i + 1, i + 1)));
                            }
                            else
                            {
                                takenVoxelsFrom.Add(new string[] { iMask.Name, (i + 1).ToString(), "-" },
                                        Image4DFloat.GetMaskedVoxels(
                                            NodeExtractFrames.ExtractFrames(sourceImage, i + 1, i + 1),
                                            NodeExtractFrames.ExtractFrames(iMask, 1, 1)));
                            }
                        }
                    }
                }
                else
                {
                    //check dims on rest
                    if (!sourceImage.IsSizeCompatible4D(iMask))
                    {
                        // Whole-image mode needs a 4D-compatible mask. A single-frame mask is
                        // tiled across all frames by indexing with k % CountVolume: with
                        // CountVolume 1000, voxel 2500 takes mask voxel 500. A mask with any other
                        // frame count is rejected.
                        if (iMask.SizeT == 1)
                        {
                            Image4DBool iMaskNew = Image4DBool.CloneEmpty(sourceImage);
                            for (int k = 0; k < iMaskNew.Count; k++)
                                iMaskNew[k] = iMask[k % iMask.CountVolume];

                            // The tiled copy replaces the mask for the rest of this loop
                            // iteration.
                            iMask = iMaskNew;
                        }
                        else
                            throw new Exception("Mask '" + iMask.Name + "' is not compatible with image: " + sourceImage.Name);
                    }

                    // In slice mode the mask's XY slice is cut at the same 1-based index as the
                    // image slice, so both hold matching voxels.
                    if (CalcSlicewise)
                    {
                        for (int i = 0; i < sourceImage.SizeZ; i++)
                        {
                            takenVoxelsFrom.Add(new string[] { iMask.Name, "-", (i + 1).ToString() }, 
                                Image4DFloat.GetMaskedVoxels(
                                    NodeExtractSlices.GetSlice(sourceImage, Image4D.ImagePlane.XY, i + 1, i + 1),
                                    NodeExtractSlices.GetSlice(iMask, Image4D.ImagePlane.XY, i + 1, i + 1))
                            );
                        }
                    }
                    else
                    {
                        takenVoxelsFrom.Add(new string[] { iMask.Name, "-", "-" }, 
                            Image4DFloat.GetMaskedVoxels(sourceImage, iMask));
                    }
                }
            }
            #endregion

            //aggregate stats
            foreach (KeyValuePair<string[], float[]> kvp in takenVoxelsFrom)
            {
                string tMask = kvp.Key[0];
                string tFrame = kvp.Key[1];
                string tSlice = kvp.Key[2];
                // Every row starts with the same seven identifying values as the header row built
                // in BasicStats.
                List<string> row = new List<string>() { sourceImage.Metadata.PatientID, sourceImage.Metadata.PatientName, sourceImage.Metadata.SeriesDate, sourceImage.Name, tMask,tFrame,tSlice };
                float[] takenVoxels = kvp.Value;

                // A group is empty when a mask selects nothing in that frame, slice or image.
                if (takenVoxels.Length == 0)
                {
                    #region ' Zero 0 '
                    // With SkipEmpty set, the group is dropped without any row. Otherwise one "0"
                    // is written per enabled column, including two for skewness, three for
                    // kurtosis and one per percentile, so the row still matches the header width.
                    if (!SkipEmpty)
                    {
                        if (cMean)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cMax)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cMin)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cSD)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cVol)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cMedian)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cSkewness)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cSkewness)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cKurtosis)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cKurtosis)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (cKurtosis)
                            row.Add(0.ToString(CultureInfo.InvariantCulture));

                        if (CalcP)
                        {
                            foreach (int pc in pcsList)
                                row.Add(0.ToString(CultureInfo.InvariantCulture));
                        }

                        result.AddRow(row.ToArray());
                    }
                    #endregion
                }
                else
                {

                    #region ' Variables '
                    double mean = 0;
                    double min = 0;
                    double max = 0;
                    double sd = 0;
                    double volume = 0;
                    double median = 0;
                    double skewness = 0;
                    double adjskewness = 0;
                    double kurtosis = 0;
                    double kurtosisUnbiased = 0;
                    double excesskurtosis = 0;

                    List<double> percentiles = new List<double>();
                    #endregion

                    #region ' Calculations '
                    // Mean and standard deviation are also computed when only skewness or kurtosis
                    // is enabled, because both values are passed into those calculations.
                    if (cMean || cKurtosis || cSkewness)
                    {
                        mean = Image4DFloat.Mean(takenVoxels);
                        ProgressStep();
                    }

                    if (cMax)
                    {
                        max = Image4DFloat.Max(takenVoxels);
                        ProgressStep();
                    }

                    if (cMin)
                    {
                        min = Image4DFloat.Min(takenVoxels);
                        ProgressStep();
                    }

                    // Like the mean, the standard deviation must be computed before the skewness
                    // and kurtosis steps further down.
                    if (cSD || cKurtosis || cSkewness)
                    {
                        sd = Image4DFloat.SD(takenVoxels);
                        ProgressStep();
                    }

                    if (cVol)
                    {
                        // When rows are not split by frame, the voxel count is divided by SizeT
                        // using integer division; a single-frame row keeps its count. It is then
                        // multiplied by the voxel volume, then divided by 1000 to give the "Volume
                        // cc" column. For example, 10 frames of 500 selected voxels is 5000 / 10 =
                        // 500 voxels. With a voxel volume of 8 that is 500 * 8 / 1000 = 4.
                        volume = sourceImage.VoxelVolume * (takenVoxels.Length / (tFrame == "-" ? sourceImage.SizeT : 1)) / 1000;
                        ProgressStep();
                    }

                    // This is evaluated as cMedian || (CalcP && pcsList.Count > 0). A single call
                    // returns the median and fills percentiles for the entries of pcsList; when
                    // CalcP is off, the filled list is simply not written.
                    if (cMedian || CalcP && pcsList.Count > 0)
                    {
                        Image4DFloat.Median(takenVoxels, pcsList, out median, percentiles);
                        ProgressStep();
                    }

                    if (cSkewness)
                    {
                        // Skewness uses the mean and sd computed above, and the adjusted value is
                        // derived from that skewness, so these calls must stay after the mean and
                        // sd steps.
                        skewness = Image4DFloat.Skewness(takenVoxels, mean, sd);
                        adjskewness = Image4DFloat.AdjustedSkewness(takenVoxels, skewness);
                        ProgressStep();
                    }

                    if (cKurtosis)
                    {
                        kurtosis = Image4DFloat.Kurtosis(takenVoxels, mean, sd);
                        // Excess kurtosis is the plain kurtosis minus 3; for example, 4.2 gives
                        // 1.2.
                        excesskurtosis = kurtosis - 3d;
                        // The unbiased value is derived from the plain kurtosis, so it must be
                        // computed after it.
                        kurtosisUnbiased = Image4DFloat.KurtosisUnbiased(takenVoxels, kurtosis);
                        ProgressStep();
                    }
                    #endregion

                    #region ' Result '
                    // Values are appended in header order using the invariant culture, so decimals
                    // always use a point regardless of the machine's locale.
                    if (cMean)
                        row.Add(mean.ToString(CultureInfo.InvariantCulture));

                    if (cMax)
                        row.Add(max.ToString(CultureInfo.InvariantCulture));

                    if (cMin)
                        row.Add(min.ToString(CultureInfo.InvariantCulture));

                    if (cSD)
                        row.Add(sd.ToString(CultureInfo.InvariantCulture));

                    if (cVol)
                        row.Add(volume.ToString(CultureInfo.InvariantCulture));

                    if (cMedian)
                        row.Add(median.ToString(CultureInfo.InvariantCulture));

                    if (cSkewness)
                        row.Add(skewness.ToString(CultureInfo.InvariantCulture));

                    if (cSkewness)
                        row.Add(adjskewness.ToString(CultureInfo.InvariantCulture));

                    if (cKurtosis)
                        row.Add(kurtosis.ToString(CultureInfo.InvariantCulture));

                    if (cKurtosis)
                        row.Add(kurtosisUnbiased.ToString(CultureInfo.InvariantCulture));

                    if (cKurtosis)
                        row.Add(excesskurtosis.ToString(CultureInfo.InvariantCulture));

                    // Writes whatever Median added to percentiles; whenever there are percentile
                    // headers, pcsList is non-empty, so the Median call above has run.
                    if (CalcP)
                    {
                        foreach (double p in percentiles)
                            row.Add(p.ToString(CultureInfo.InvariantCulture));
                    }

                    // A row is added for every non-empty group, while an empty group adds one only
                    // when SkipEmpty is off.
                    result.AddRow(row.ToArray());
                    #endregion
                }
            }
        }

        #endregion
    }
}
