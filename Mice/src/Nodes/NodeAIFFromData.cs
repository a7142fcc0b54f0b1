/*
 * Builds AIF curves from a dynamic 4D series and a boolean mask. The mask is copied into a 0/1
 * float label image, each region found in it selects a set of voxels, and at each time point the
 * mean or maximum of those voxels becomes one curve point. Time offsets become minutes on the X
 * axis, and all curves go out together as one CurveCollection on the AIF output.
 */
using System;
using System.ComponentModel;

using Mice.Types;


using System.Threading.Tasks;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeAIFFromData : Node
    {
        public enum AIFType
        {
            Mean,
            Max
        }

        /// <summary>
        /// Selects the per-time-point reduction used in Evaluate; setting it through DataFrom
        /// invalidates the node so the curves are recomputed.
        /// </summary>
        AIFType dataFrom;

        [DisplayName("AIF from")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Use the mean or max of the ROI to produce the AIF.")]
        public AIFType DataFrom
        {
            get { return dataFrom; }
            set
            {
                dataFrom = value;
                Invalidate();
            }
        }

        public NodeAIFFromData() : base()
        {
            Name = "AIF From Data";
            NodeVersion = "0.1";
            ToolTip = "Tooltip Missing.";

            this.AddOutput<CurveCollection>("AIF");
            this.AddInput<Image4DFloat>("Dynamic Series");
            this.AddInput<Image4DBool >("Mask");
        }

        public override void Evaluate()
        {
            Image4DFloat dynamicSeries = Inputs["Dynamic Series"].GetValue<Image4DFloat>();

            int sizeTime = dynamicSeries.SizeT;
            

            if (sizeTime < 3)
                throw new Exception("The dynamic series must contain atleast 3 time points.");

            Image4DBool regionsMask = Inputs["Mask"].GetValue<Image4DBool >();

            // The mask becomes a float image of the same shape, holding 1 inside and 0 outside,
            // which is the form the size checks and region lookup work on.
            Image4DFloat regions = Image4DFloat.CloneEmpty(regionsMask);

            // Each voxel is written independently, so the copy runs in parallel; an abort request
            // calls Break so no further iterations are started.
            Parallel.For(0, regionsMask.Count, (i, state) =>
            {
                if (Aborting)
                    state.Break();

                if (regionsMask[i])
                    regions[i] = 1f;
                else
                    regions[i] = 0f;
            });

            if (!dynamicSeries.IsSizeCompatible3D(regions))
            {
                throw new Exception("Time series and region image has to have the same matrix sizes.");
            }
            // The label image must be a single frame, since each region has to map to one fixed
            // voxel set for every time point.
            if (regions.SizeT > 1)
            {
                throw new Exception("Label map can't be a time series.");
            }

            CurveCollection output = new CurveCollection("AIF", "Time [min]", "Cp [mM]");

            TimeSpan[] timeOffsets = dynamicSeries.TimeOffset;
            int n = timeOffsets.Length;
            double[] times = new double[n];
            // Offsets are stored in minutes; for example, 90 s becomes 1.5.
            for (int idx = 0; idx < n; idx++) { times[idx] = timeOffsets[idx].TotalSeconds / 60.0; }

            
            foreach (var kvp in regions.GetRegionIndexDictionary())
            {
                Curve c = new Curve("AIF");
                double[] vs = new double[n];

                for (int j = 0; j < n; j++)
                {
                    float[] voxelValues = dynamicSeries.GetVoxels(kvp.Value, j);
                    // With Mean, a region whose voxels hold 2, 4 and 9 at one time point gives 5;
                    // with Max it gives 9.
                    switch (dataFrom)
                    {
                        case AIFType.Mean:
                            vs[j] = Image4DFloat.Mean(voxelValues);
                            break;
                        
                        case AIFType.Max:
                            vs[j] = Image4DFloat.Max(voxelValues);
                            break;

                    }
                    c.AddPoint(times[j], vs[j]);
                }
                
                output.Curves.Add(c);
            }

            Outputs["AIF"].SetValue(output);
            SetAllOutputsReady();
        }
    }
}
