/*
 * Builds a histogram curve for each connected image and returns all of them in one curve
 * collection. The bounds are either each image's own minimum and maximum or the fixed LB and UB
 * shared by all images. Each bin becomes one point at the bin centre, holding either its count or
 * the base-10 logarithm of that count. Each curve takes the image's name as its title.
 */
using Extreme.DataAnalysis;
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImageHistogram : Node
    {
        #region Node Properties

        private int bins = 100;
        [DisplayName("Bins")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("Sets the number of bins for the histogram(s).")]
        public int Bins
        {
            get
            {
                return bins;
            }
            set
            {
                // Values below 1 are ignored, so there is always at least one bin.
                if (value >= 1)
                {
                    bins = value;
                    Invalidate();
                }
            }
        }

        private bool ab = true;
        [DisplayName("Automatic Bounds")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("If TRUE, the bounds for each histogram will be the lowest and highest voxel value in each image.")]
        public bool AB
        {
            get
            {
                return ab;
            }
            set
            {
                ab = value;
                Invalidate();
            }
        }

        private float lb = 0;
        [DisplayName("Lower Bound")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("If not using automatic bounds this value will be used as the lower bound for all histograms.")]
        public float LB
        {
            get
            {
                return lb;
            }
            set
            {
                lb = value;
                Invalidate();
            }
        }

        private float ub = 1000;
        [DisplayName("Upper Bound")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("If not using automatic bounds this value will be used as the upper bound for all histograms.")]
        public float UB
        {
            get
            {
                return ub;
            }
            set
            {
                ub = value;
                Invalidate();
            }
        }

        private bool log = false;
        [DisplayName("Logarithmic Scale")]
        [Category("Histogram")]
        [Browsable(true)]
        [Description("If TRUE the histogram will be presented in a logarithmic scale.")]
        public bool Log
        {
            get
            {
                return log;
            }
            set
            {
                log = value;
                Invalidate();
            }
        }
        #endregion

        public NodeImageHistogram()
        {
            Name = "Histogram";
            NodeVersion = "0.1";
            ToolTip = "Creates histogram plots for connected images.";
            AddInputMulti<Image4DFloat>("Images");
            AddOutput<CurveCollection>("Out");
        }

        public override void Evaluate()
        {
            var histograms = new CurveCollection("Histogram", "Bin Center Value", "Count");
            if (log)
            {
                histograms.YTitle = "Log(Count)";
            }
            // These start as the fixed bounds and are replaced for each image only when automatic
            // bounds are on.
            float lowerBound = LB;
            float upperBound = UB;
            foreach (var image in Inputs["Images"].GetValues<Image4DFloat>())
            {
                if (AB)
                {
                    lowerBound = image.Min();
                    upperBound = image.Max();
                }
                // Example: bounds 0 and 1000 with 100 bins give bins 10 wide.
                var histogram = Histogram.CreateEmpty(lowerBound, upperBound, bins);
                // The whole flat voxel array is tabulated, so every slice and every frame is
                // counted.
                histogram.Tabulate(image.GetArray());
                var curve = new Curve(image.Name);
                if (!log)
                {
                    foreach(var bin in histogram.BinsAndValues)
                    {
                        // Bin centre is the lower edge plus half the width. Example: a bin from 10
                        // to 20 gives 15.
                        var value = bin.Key.LowerBound + (bin.Key.UpperBound - bin.Key.LowerBound) / 2f;
                        curve.AddPoint(value, bin.Value);
                    }
                }
                else
                {
                    foreach (var bin in histogram.BinsAndValues)
                    {
                        var value = bin.Key.LowerBound + (bin.Key.UpperBound - bin.Key.LowerBound) / 2f;
                        // Log10 of 0 is negative infinity, so empty bins are plotted as 0, the
                        // same height as a count of 1.
                        if (bin.Value <= 0)
                        {
                            curve.AddPoint(value, 0f);
                        }
                        else
                        {
                            curve.AddPoint(value, Math.Log10(bin.Value));
                        }
                    }
                }
                histograms.Curves.Add(curve);
            }
            SetRunProgress(100);
            Outputs["Out"].SetValue(histograms);
            SetAllOutputsReady();
        }
    }
}
