/*
 * Integrates each voxel's time course with the trapezoid rule over the leading frames whose time
 * offsets lie within Seconds, first subtracting a per-voxel baseline image, or 0 when none is
 * connected. Evaluate checks the baseline's size and calls CalcAUC. CalcAUC picks how many frames
 * to use from the frame time offsets, then accumulates one trapezoid per pair of adjacent frames
 * into a single-volume result.
 */
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeAreaUnderCurve : Node
    {
        [DisplayName("Timespan(s)")]
        [Category("Area Under Curve")]
        [Browsable(true)]
        [Description("The number of seconds the algorithm should use to calculate the area. This value needs to be high enough to include at least two frames.")]
        public double Seconds
        {
            get { return time; }
            set
            {
                // A zero or negative value is ignored and the previous timespan stays, though
                // Invalidate is still called.
                if (value > 0)
                    time = value;
                Invalidate();
            }
        }

        double time = 1.0;

        public NodeAreaUnderCurve()
        {
            Name = "Area Under Curve";
            NodeVersion = "0.1";

            ToolTip = "Calulates the area under the curve for each voxel in a dynamic series over a set timespan. If a baseline image is connected values from this image will be subtracted from each voxel before it is added, if no baseline image is connected 0 will be used as baseline.";

            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Time Series");
            AddInputOptional<Image4DFloat>("Baseline");
        }

        public override void Evaluate()
        {
            Image4DFloat dynamicImage = Inputs["Time Series"].GetValue<Image4DFloat>();
            Image4DFloat baselineImage = null;
            if (Inputs["Baseline"].HasConnectedNodes())
            {
                baselineImage = Inputs["Baseline"].GetValue<Image4DFloat>();
                if (!baselineImage.IsSizeCompatible3D(dynamicImage))
                    throw new Exception("Matrix sizes not compatible.");
            }

            Outputs["Out"].SetValue(CalcAUC(dynamicImage, baselineImage, 0.0f));
            SetAllOutputsReady();
        }


        Image4DFloat CalcAUC(Image4DFloat dynamicImage, Image4DFloat baselineImage, float baseline)
        {
            if (dynamicImage.SizeT < 2)
                throw new Exception("The image only contains 1 frame.");

            // nrOfframes counts frames with an offset of at most time. With offsets 0, 2, 4 and
            // time 3, nrOfframes is 2; with time 4 it is 3. If every offset is below time, it
            // stays at SizeT and all frames are used.
            int nrOfframes = dynamicImage.SizeT;
            for (int t = 0; t < dynamicImage.SizeT; t++)
            {
                if (dynamicImage.TimeOffset[t].TotalSeconds >= time)
                {
                    // A frame lying exactly at the timespan is included, while the first frame
                    // past it is excluded.
                    if (dynamicImage.TimeOffset[t].TotalSeconds == time)
                    {
                        nrOfframes = t + 1;
                        break;
                    }
                    else
                    {
                        nrOfframes = t;
                        break;
                    }
                }
            }
            // With offsets 0, 2 and 4 and a timespan of 1, only the first frame qualifies, so
            // nrOfframes is 1 and this throws.
            if (nrOfframes < 2)
                throw new Exception("Increase timespan, at least 2 frames needed.");
            if (nrOfframes > dynamicImage.SizeT)
                throw new Exception("To calculate " + time.ToString() + " seconds " + nrOfframes.ToString() + " frames would be needed, I only have " + dynamicImage.SizeT.ToString() + ".");

            Image4DFloat result = dynamicImage.CloneEmpty3D("AUC");

            // Progress is set to 100 once, before the voxel loop, with no per-voxel steps.
            SetRunProgress(100);
            int[] frameIndex = dynamicImage.GetStartIndexAllFrames();
            for (int i = 0; i < result.Count; i++)
            {
                // The baseline parameter is overwritten per voxel when an image exists; otherwise
                // it stays at the 0 passed by Evaluate.
                if (baselineImage != null)
                    baseline = baselineImage[i];
                for (int frameNr = 0; frameNr < nrOfframes - 1; frameNr++)
                {
                    // Each trapezoid is Δt times the mean of the two baseline-subtracted samples;
                    // offsets 0 and 2 s with values 10 and 20 and baseline 4 add 2·(6+16)/2 = 22
                    // to whatever CloneEmpty3D left in result[i].
                    result[i] += (float)((dynamicImage.TimeOffset[frameNr + 1] - dynamicImage.TimeOffset[frameNr]).TotalSeconds * ((dynamicImage[frameIndex[frameNr] + i] - baseline + dynamicImage[frameIndex[frameNr + 1] + i] - baseline) / 2));
                }
            }
            return result;
        }
    }
}
