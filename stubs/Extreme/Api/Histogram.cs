// Stand-in for the numerics library's histogram: equal-width bins over [lower, upper], each closed below and open above except the last.
using System;
using System.Collections.Generic;

namespace Extreme.DataAnalysis
{
    public class HistogramBin
    {
        internal HistogramBin(double lowerBound, double upperBound)
        {
            LowerBound = lowerBound;
            UpperBound = upperBound;
        }

        public double LowerBound { get; }
        public double UpperBound { get; }
    }

    public class Histogram
    {
        readonly double lower, upper;
        readonly double[] counts;

        Histogram(double lower, double upper, int binCount)
        {
            this.lower = lower;
            this.upper = upper;
            counts = new double[binCount];
        }

        public static Histogram CreateEmpty(double lowerBound, double upperBound, int binCount) => new Histogram(lowerBound, upperBound, binCount);

        /// <summary>Counts each value into its bin; values outside the bounds, and NaN, are not counted.</summary>
        public void Tabulate(IEnumerable<float> values)
        {
            double width = (upper - lower) / counts.Length;
            foreach (float value in values)
            {
                if (!(value >= lower && value <= upper))
                    continue;
                int bin = value == upper ? counts.Length - 1 : Math.Min((int)((value - lower) / width), counts.Length - 1);
                counts[bin]++;
            }
        }

        public IEnumerable<KeyValuePair<HistogramBin, double>> BinsAndValues
        {
            get
            {
                double width = (upper - lower) / counts.Length;
                for (int i = 0; i < counts.Length; i++)
                    yield return new KeyValuePair<HistogramBin, double>(
                        new HistogramBin(lower + i * width, i == counts.Length - 1 ? upper : lower + (i + 1) * width), counts[i]);
            }
        }
    }
}
