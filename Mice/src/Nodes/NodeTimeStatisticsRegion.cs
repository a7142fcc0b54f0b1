/*
 * Computes statistics of a 4D time series frame by frame inside each labelled region of a
 * single-frame label map, producing one table and five curve sets. Evaluate checks that the matrix
 * sizes agree and that the label map has one frame, then groups voxel indices by label through
 * GetRegionIndexDictionary. For every label and time step it gathers the region's voxels, computes
 * mean, min, max, sum and standard deviation, appends one table row and adds one point to each of
 * five curves. The Tag property names both the data collection and its single table.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Mice.Types;

namespace Mice.Nodes
{
    class NodeTimeStatisticsRegion : Node
    {
        private string tag;

        [DisplayName("Tag"), Category("Node"), Browsable(true), Description("The name of the data. If you export the data to .xls or .csv, this will be used as the file name.")]
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
                Invalidate();
            }
        }

        public NodeTimeStatisticsRegion()
        {
            Name = "Time Statistics";
            NodeVersion = "0.1";
            ToolTip = "Calculate statistics of a time series, frame by frame, in supplied regions.";

            AddOutput<DataCollection>("Data");
            AddOutput<CurveCollection>("Mean");
            AddOutput<CurveCollection>("Min");
            AddOutput<CurveCollection>("Max");
            AddOutput<CurveCollection>("Sum");
            AddOutput<CurveCollection>("SD");

            AddInput<Image4DFloat>("Time Series");
            AddInput<Image4DFloat>("Label Maps");

            // Set through the property so the default name goes through the same path as user
            // edits.
            Tag = "Time Statistics";
        }

        public override void Evaluate()
        {
            Image4DFloat timeSeries = Inputs["Time Series"].GetValue<Image4DFloat>();
            Image4DFloat regionMap = Inputs["Label Maps"].GetValue<Image4DFloat>();

            // Only the 3D matrix has to match, so one label map applies to every frame of the
            // series.
            if (!timeSeries.IsSizeCompatible3D(regionMap))
            {
                throw new Exception("Time series and region image has to have the same matrix sizes.");
            }

            // The region indices are taken from the label map's one frame and reused for each time
            // step.
            if (regionMap.SizeT > 1)
            {
                throw new Exception("Label map can't be a time series.");
            }

            CurveCollection meanCurves = new CurveCollection("Label Map Mean Values", "Time(s)", "Label Map Mean Value");
            CurveCollection minCurves = new CurveCollection("Label Map Min Values", "Time(s)", "Label Map Min Value");
            CurveCollection maxCurves = new CurveCollection("Label Map Max Values", "Time(s)", "Label Map Max Value");
            CurveCollection sumCurves = new CurveCollection("Label Map Sums", "Time(s)", "Label Map Sum");
            CurveCollection sdCurves = new CurveCollection("Label Map Standard Deviations", "Time(s)", "Label Map Standard Deviation");

            // Column order must match the rows built below: seven fixed columns from initialRow,
            // then the time and the five statistics.
            List<string> headerRow = new List<string>();
            headerRow.Add("Patient ID");
            headerRow.Add("Patient Name");
            headerRow.Add("Series Date");
            headerRow.Add("Image Name");
            headerRow.Add("Label Map Name");
            headerRow.Add("Label");
            headerRow.Add("Num Voxels");
            headerRow.Add("Time Step");
            headerRow.Add("Mean");
            headerRow.Add("Min");
            headerRow.Add("Max");
            headerRow.Add("Sum");
            headerRow.Add("Standard Deviation");

            // The series has one time point per TimeOffset entry; their offsets in seconds become
            // the x values of every curve and the "Time Step" column.
            int N = timeSeries.TimeOffset.Length;

            double[] time_in_seconds = new double[N];

            for (int i = 0; i < N; i++)
            {
                time_in_seconds[i] = timeSeries.TimeOffset[i].TotalSeconds;
            }

            DataCollection dataCollection = new DataCollection();
            string name = Tag;
            dataCollection.Name = name;
            // The table gets the same name that AddRow uses below to find it.
            dataCollection.NewDataTable(name, headerRow);

            // Keyed by label value; the count of each label's index list is reported as "Num
            // Voxels".
            Dictionary<int, List<int[]>> regionIndices = regionMap.GetRegionIndexDictionary();

            foreach (KeyValuePair<int, List<int[]>> kvp in regionIndices)
            {
                // Each curve is named by its label, so every collection holds one curve per label.
                Curve meanCurve = new Curve(kvp.Key.ToString());
                Curve minCurve = new Curve(kvp.Key.ToString());
                Curve maxCurve = new Curve(kvp.Key.ToString());
                Curve sumCurve = new Curve(kvp.Key.ToString());
                Curve sdCurve = new Curve(kvp.Key.ToString());

                // These arrays only carry each frame's values into the row and the curves.
                double[] mean_stats = new double[N];
                double[] min_stats = new double[N];
                double[] max_stats = new double[N];
                double[] sum_stats = new double[N];
                double[] sd_stats = new double[N];

                // The columns shared by all rows of this label; ToList makes a copy for each time
                // step, so adding to one row never changes the next.
                string[] initialRow = new string[] { timeSeries.Metadata.PatientID, timeSeries.Metadata.PatientName, timeSeries.Metadata.SeriesDate, timeSeries.Name, regionMap.Name,
                    kvp.Key.ToString(), kvp.Value.Count.ToString() };

                for (int i = 0; i < N; i++)
                {
                    // Reads frame i at the label's voxel positions.
                    float[] voxels = timeSeries.GetVoxels(kvp.Value, i);

                    mean_stats[i] = Image4DFloat.Mean(voxels);
                    min_stats[i] = Image4DFloat.Min(voxels);
                    max_stats[i] = Image4DFloat.Max(voxels);
                    sum_stats[i] = Image4DFloat.Sum(voxels);
                    sd_stats[i] = Image4DFloat.SD(voxels);

                    List<string> row = initialRow.ToList();
                    // InvariantCulture keeps '.' as the decimal separator whatever the machine's
                    // locale, so exported .csv and .xls values read the same everywhere.
                    row.Add(time_in_seconds[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    row.Add(mean_stats[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    row.Add(min_stats[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    row.Add(max_stats[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    row.Add(sum_stats[i].ToString(System.Globalization.CultureInfo.InvariantCulture));
                    row.Add(sd_stats[i].ToString(System.Globalization.CultureInfo.InvariantCulture));

                    // One row per label and frame: 3 labels over 10 frames give 30 rows, and each
                    // curve gets 10 points.
                    dataCollection.AddRow(name, row.ToArray());

                    meanCurve.AddPoint(time_in_seconds[i], mean_stats[i]);
                    minCurve.AddPoint(time_in_seconds[i], min_stats[i]);
                    maxCurve.AddPoint(time_in_seconds[i], max_stats[i]);
                    sumCurve.AddPoint(time_in_seconds[i], sum_stats[i]);
                    sdCurve.AddPoint(time_in_seconds[i], sd_stats[i]);
                }

                meanCurves.Curves.Add(meanCurve);
                minCurves.Curves.Add(minCurve);
                maxCurves.Curves.Add(maxCurve);
                sumCurves.Curves.Add(sumCurve);
                sdCurves.Curves.Add(sdCurve);
            }

            // Outputs are published only after every label has been processed.
            Outputs["Data"].SetValue(dataCollection);
            Outputs["Mean"].SetValue(meanCurves);
            Outputs["Min"].SetValue(minCurves);
            Outputs["Max"].SetValue(maxCurves);
            Outputs["Sum"].SetValue(sumCurves);
            Outputs["SD"].SetValue(sdCurves);

            SetAllOutputsReady();
        }
    }
}
