/*
 * Computes the selected summary statistics over the y values of the first curve in the incoming
 * collection and exposes one double output per enabled statistic. Each flag setter rebuilds the
 * output list, so an output exists only while its flag is true, and Evaluate writes only to those
 * same names. The flags and output names must stay in step, or a lookup in Evaluate fails. The
 * full width at half maximum is found by shifting the curve so its minimum is zero, then walking
 * its segments for the first two crossings of a horizontal line at half the shifted peak, and
 * returning the distance between them.
 */
using Mice.Types;
using System;
using System.Linq;
using MathNet.Numerics.Statistics;
using MathNet.Numerics.Interpolation;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    class NodeCurveToDouble : Node
    {
        /// <summary>
        /// Backing flags for the statistic properties; each true flag adds one named double output
        /// in BuildOutputs and one computed value in Evaluate.
        /// </summary>
        bool mVV;
        bool mIVV;
        bool mAVV;
        bool vVSUM;
        bool vVSD;
        bool fwhm;

        [System.ComponentModel.DisplayName("Mean")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Calculate the mean value of the curve.")]
        public bool MVV
        {
            get { return mVV; }
            // Every flag setter rebuilds the outputs before invalidating, so the output set
            // already matches the flags when the node is next evaluated.
            set { mVV = value; BuildOutputs(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Min")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Calculate the minimum value of the curve.")]
        public bool MIVV
        {
            get { return mIVV; }
            set { mIVV = value; BuildOutputs(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Max")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Calculate the maximum value of the curve.")]
        public bool MAVV
        {
            get { return mAVV; }
            set { mAVV = value; BuildOutputs(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Sum")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Calculate the sum of the curve.")]
        public bool VVSUM
        {
            get { return vVSUM; }
            set { vVSUM = value; BuildOutputs(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Standard Deviation")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Calculate the standard deviation of the curve.")]
        public bool VVSD
        {
            get { return vVSD; }
            set { vVSD = value; BuildOutputs(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Full Width Half Maximum")]
        [System.ComponentModel.Category("Statistics")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Try to find the full width half maximum value of the curve.")]
        public bool FWHM
        {
            get { return fwhm; }
            set { fwhm = value; BuildOutputs(); Invalidate(); }
        }

        /// <summary>
        /// Disconnects and clears all outputs, then re-adds one per enabled flag in a fixed order:
        /// Mean, Min, Max, Sum, Standard Deviation, Full Width Half Maximum. The rebuild happens
        /// even for flags that did not change.
        /// </summary>
        void BuildOutputs()
        {
            DisconnectOutputs();
            Outputs.Clear();
            if (MVV) { AddOutput<double>("Mean"); }
            if (MIVV) { AddOutput<double>("Min"); }
            if (MAVV) { AddOutput<double>("Max"); }
            if (VVSUM) { AddOutput<double>("Sum"); }
            if (VVSD) { AddOutput<double>("Standard Deviation"); }
            if (FWHM) { AddOutput<double>("Full Width Half Maximum"); }
            Redraw();
        }

        public NodeCurveToDouble()
        {
            Name = "Numbers";
            NodeVersion = "0.1";
            AllowParameterInputs = false;
            AddInput<CurveCollection>("Curve");
        }
        public override void Evaluate()
        {
            // Only the first curve of the collection is read; any further curves are ignored.
            var curve = Inputs["Curve"].GetValue<CurveCollection>().Curves[0];

            double[] xval = curve.GetXVals();
            double[] yval = curve.GetYVals();

            if (MVV)
            {
                // Mean and StandardDeviation are MathNet.Numerics.Statistics extensions, and Min,
                // Max and Sum come from LINQ; MathNet's StandardDeviation is the sample form,
                // dividing by n − 1.
                Outputs["Mean"].SetValue(yval.Mean());
            }
            if (MIVV)
            {
                Outputs["Min"].SetValue(yval.Min());
            }
            if (MAVV)
            {
                Outputs["Max"].SetValue(yval.Max());
            }
            if (VVSUM)
            {
                Outputs["Sum"].SetValue(yval.Sum());
            }
            if (VVSD)
            {
                Outputs["Standard Deviation"].SetValue(yval.StandardDeviation());
            }
            if (FWHM)
            {
                // Subtracting the minimum puts the baseline at zero. For example, y = {2, 4, 10,
                // 4, 2} becomes {0, 2, 8, 2, 0}, with peak 8 and half maximum 4.
                double max = yval.Max();
                double min = yval.Min();

                double[] ycorval = new double[yval.Length];
                for (int i = 0; i < xval.Length; i++)
                {
                    ycorval[i] = yval[i] - min;
                }

                double yM = ycorval.Max();
                min = ycorval.Min();

                double halfMax = yM/2;
                double xLinLast = xval.First();
                double xLinLastNext = xval.Last();
                // A horizontal line at halfMax spanning the first to the last x value; each data
                // segment is tested against it.
                Line2 baseLine = new Line2(new Vector2(xLinLast, halfMax), new Vector2(xLinLastNext, halfMax));

                Vector2 left = Vector2.Zero;
                Vector2 right = Vector2.Zero;
                bool fl = false;
                bool fr = false;
                // Trace with x = {0, 1, 2, 3, 4} and shifted y = {0, 2, 8, 2, 0}. Segment 0 stays
                // below 4. Segment 1, rising from 2 to 8, crosses at (1.333, 4) and sets left.
                // Segment 2, falling from 8 to 2, crosses at (2.667, 4) and sets right, and the
                // loop ends.
                for (int i = 0; i < (xval.Length-1); i++)
                {
                    Line2 dataLine = new Line2(new Vector2(xval[i], ycorval[i]), new Vector2(xval[i + 1], ycorval[i + 1]));
                    if (!fl)
                    {
                        // A point lying exactly on halfMax at a segment start is taken as the left
                        // crossing directly, without an intersection test.
                        if(ycorval[i] == halfMax)
                        {
                            left = new Vector2(xval[i], ycorval[i]);
                            fl = true;
                        }
                        else
                        {
                            fl = dataLine.Intersects(baseLine, out left);
                        }
                    }
                    else if (!fr)
                    {
                        // A point on half maximum is taken at the segment's end: its start is the
                        // left crossing itself or was checked as the previous segment's end.
                        if (ycorval[i + 1] == halfMax)
                        {
                            right = new Vector2(xval[i + 1], ycorval[i + 1]);
                            fr = true;
                        }
                        else if (ycorval[i] != halfMax)
                        {
                            
                            fr = dataLine.Intersects(baseLine, out right);
                        }
                    }

                    // The walk stops at the first right crossing, so later crossings, such as
                    // those of a second peak, are never considered.
                    if (fr)
                    {
                        break;
                    }
                }

                if (fl && fr)
                {
                    // Both points lie at height halfMax, so their distance is their x gap: 1.333
                    // in the traced example.
                    Outputs["Full Width Half Maximum"].SetValue(left.EuclidianDistance(right));
                }
                else
                {
                    // Reached when fewer than two crossings were found, for example on a monotonic
                    // curve that crosses half maximum only once.
                    throw new Exception("Could not find two intersection points at half maximum.");
                }
            }

            // Runs only after every enabled output has been written; an exception thrown earlier
            // skips this call.
            SetAllOutputsReady();
        }
    }

}
