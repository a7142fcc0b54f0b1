/*
 * Computes statistics along the time axis of a 4D float image for each voxel, writing each
 * statistic into its own 3D image, optionally only where a boolean mask is true. The boolean
 * properties and the percentile string choose which statistics exist; their setters rebuild the
 * node's inputs and outputs through UpdateIO, so output names follow the options. Evaluate reads
 * the image and optional mask and hands them to BasicStats. BasicStats loops over X serially and Z
 * in parallel, copies each voxel's time series into a buffer, fills the requested images, then
 * publishes them under the names UpdateIO declared. Percentile images are matched to outputs by
 * their position in the sorted, de-duplicated pcsList.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

using MathNet.Numerics.Statistics;

using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Node computing per-voxel statistics over the time axis, producing 3D images, optionally only
    /// inside a mask.
    /// </summary>
    class NodeTimeImageStatistics : Node
    {
        /// <summary>
        /// Written where skewness or kurtosis come out NaN.
        /// </summary>
        private float unNum = 0;
        /// <summary>
        /// Each flag is read in three places: UpdateIO to declare outputs, the voxel loop to
        /// compute, and the end of BasicStats to publish. All three must use the same output names.
        /// </summary>
        private bool cMean = false;
        private bool cMax = false;
        private bool cMin = false;
        private bool cSD = false;
        private bool cMedian = false;
        private bool cKurtosis = false;
        private bool cSkewness = false;
        /// <summary>
        /// calcP only gates percentile outputs. pcs holds the normalized text shown to the user;
        /// pcsList holds the parsed values used for computing and naming.
        /// </summary>
        private bool calcP = false;
        private string pcs = "";
        /// <summary>
        /// Null until PCS is first assigned. The constructor assigns PCS before calling UpdateIO,
        /// which enumerates this list whenever CalcP is true.
        /// </summary>
        List<int> pcsList = null;

        [DisplayName("Set Undefined Numbers To"), Category("Node"), Browsable(true), Description("Undefined values are set to this value.")]
        public float UnNum
        {
            get
            {
                return unNum;
            }
            set
            {
                unNum = value;
                // UnNum only changes values written into existing images, so unlike the statistic
                // flags it does not rebuild the inputs and outputs.
                Invalidate();
            }
        }

        [DisplayName("Mean"), Category("Statistics"), Browsable(true), Description("Calculate the temporal mean of each voxel, or voxels defined by the mask.")]
        public bool CMean
        {
            get
            {
                return cMean;
            }
            set
            {
                cMean = value;
                Invalidate();
                // Rebuilding here makes the output list follow the flag, so turning a statistic
                // off removes its output.
                UpdateIO();
            }
        }
        [DisplayName("Max"), Category("Statistics"), Browsable(true), Description("Calculate the temporal maximum of each voxel, or voxels defined by the mask.")]
        public bool CMax
        {
            get
            {
                return cMax;
            }
            set
            {
                cMax = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Min"), Category("Statistics"), Browsable(true), Description("Calculate the temporal minimum of each voxel, or voxels defined by the mask.")]
        public bool CMin
        {
            get
            {
                return cMin;
            }
            set
            {
                cMin = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Standard Deviation"), Category("Statistics"), Browsable(true), Description("Calculate the temporal standard deviation of each voxel, or voxels defined by the mask.")]
        public bool CSD
        {
            get
            {
                return cSD;
            }
            set
            {
                cSD = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Median"), Category("Statistics"), Browsable(true), Description("Calculate the temporal median of each voxel, or voxels defined by the mask.")]
        public bool CMedian
        {
            get
            {
                return cMedian;
            }
            set
            {
                cMedian = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Kurtosis"), Category("Statistics"), Browsable(true), Description("Calculate the temporal kurtosis of each voxel, or voxels defined by the mask.")]
        public bool CKurtosis
        {
            get
            {
                return cKurtosis;
            }
            set
            {
                cKurtosis = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Skewness"), Category("Statistics"), Browsable(true), Description("Calculate the temporal skewness of each voxel, or voxels defined by the mask.")]
        public bool CSkewness
        {
            get
            {
                return cSkewness;
            }
            set
            {
                cSkewness = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Calculate Percentiles"), Category("Statistics"), Browsable(true), Description("Calculate the temporal percentiles (defined below) of each voxel, or voxels defined by the mask")]
        public bool CalcP
        {
            get
            {
                return calcP;
            }
            set
            {
                calcP = value;
                Invalidate();
                UpdateIO();
            }
        }
        [DisplayName("Percentiles"), Category("Statistics"), Browsable(true), Description("The percentiles to calculate if the 'Calculate percentiles' option is true, separated by commas.")]
        public string PCS
        {
            get
            {
                return pcs;
            }
            set
            {
                // For example, "95, 5, 5" is stored in pcs as "95, 5, 5" and in pcsList as [5,
                // 95]. "5, x" fails on "x" and leaves both fields as they were.
                string[] split = value.Split(',');

                string s = "";
                List<int> percentilesToProcess = new List<int>();

                // A blank string clears the list; otherwise empty entries become 0 and then clamp
                // to 1.
                if (split.Length != 1 || split[0].Trim().Length != 0)
                {
                    for (int i = 0; i < split.Length; i++)
                    {
                        try
                        {
                            int x;
                            if (split[i].Trim().Length == 0)
                            {
                                x = 0;
                            }
                            else
                            {
                                // int.Parse also throws for values outside the int range, so such
                                // an entry is rejected by the catch below rather than clamped.
                                x = int.Parse(split[i].Trim());
                            }

                            // Percentiles are clamped to 1 through 99, so "0, 150" becomes "1,
                            // 99".
                            if (x < 1)
                            {
                                x = 1;
                            }
                            if (x > 99)
                            {
                                x = 99;
                            }

                            percentilesToProcess.Add(x);
                            // Each accepted value is appended with a trailing ", ", which the
                            // trims after the loop remove, turning "5, 25, " into "5, 25".
                            s += x.ToString() + ", ";
                        }
                        catch
                        {
                            // Any non-integer entry discards the whole new value, leaving the
                            // previous percentiles unchanged.
                            return;
                        }
                    }
                }
                s = s.TrimEnd(' ');
                s = s.TrimEnd(',');
                // pcs keeps the entered order and any duplicates; only pcsList is de-duplicated
                // and sorted.
                pcs = s;
                // Duplicates are removed and the list sorted, so output names are unique and
                // percentile images line up with pcsList order.
                pcsList = percentilesToProcess.Distinct().ToList();
                pcsList.Sort();
                Invalidate();
                UpdateIO();
            }
        }

        /// <summary>
        /// Defaults are mean, max, min and standard deviation. The percentile list is filled but
        /// CalcP stays false, so no percentile outputs are declared yet.
        /// </summary>
        public NodeTimeImageStatistics()
        {
            Name = "Time Statistics";
            NodeVersion = "0.1";
            ToolTip = "Calculate statistical properties per pixel in a time series.";

            // These fields are set directly rather than through their properties, so UpdateIO runs
            // once at the end instead of once per flag.
            cMean = true;
            cMax = true;
            cMin = true;
            cSD = true;
            // Set through the property so pcsList is built before UpdateIO iterates it.
            PCS = "5, 25, 75, 95";

            UpdateIO();
        }

        public override void Evaluate()
        {
            Image4DBool mask = null;
            // An unconnected optional mask leaves mask null, and BasicStats then processes every
            // voxel.
            if (Inputs["Mask"].HasConnectedNodes())
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
            }

            BasicStats(Inputs["Input"].GetValue<Image4DFloat>(), mask);
            // Reached only if BasicStats returns normally. A single-frame input or an incompatible
            // mask throws before outputs are marked ready.
            SetAllOutputsReady();
        }

        void UpdateIO()
        {
            // Everything is removed and re-added so that outputs for options now turned off
            // disappear. The two inputs are declared first on every rebuild.
            RemoveAllIO();
            AddInput<Image4DFloat>("Input");
            AddInputOptional<Image4DBool>("Mask");
            if (cMean)
            {
                AddOutput<Image4DFloat>("Mean");
            }
            if (cMax)
            {
                AddOutput<Image4DFloat>("Max");
            }
            if (cMin)
            {
                AddOutput<Image4DFloat>("Min");
            }
            if (cSD)
            {
                AddOutput<Image4DFloat>("Standard Deviation");
            }
            if (cMedian)
            {
                AddOutput<Image4DFloat>("Median");
            }
            // Skewness declares two outputs and kurtosis three. Their names must match the Outputs
            // keys used when BasicStats publishes.
            if (cSkewness)
            {
                AddOutput<Image4DFloat>("Skewness (Fisher-Pearson)");
            }
            if (cSkewness)
            {
                AddOutput<Image4DFloat>("Skewness (Adjusted Fisher-Pearson)");
            }
            if (cKurtosis)
            {
                AddOutput<Image4DFloat>("Kurtosis");
            }
            if (cKurtosis)
            {
                AddOutput<Image4DFloat>("Kurtosis Unbiased");
            }
            if (cKurtosis)
            {
                AddOutput<Image4DFloat>("Excess Kurtosis");
            }
            if (CalcP)
            {
                // Names come from pcsList, so [5, 25] declares "5% Percentile" and "25%
                // Percentile", the exact keys BasicStats writes to.
                foreach (int i in pcsList)
                {
                    AddOutput<Image4DFloat>(i.ToString() + "% Percentile");
                }
            }

            // Recreated after RemoveAllIO because that call removes them too.
            AddFieldInputs();
        }

        private void BasicStats(Image4DFloat input, Image4DBool mask)
        {
            bool useMask = (mask != null);

            // One progress step per X slice, matching the single ProgressStep call after each
            // slice's parallel loop.
            SetMaxProgressSteps(input.SizeX);

            // A single frame gives no spread over time; series of one frame are rejected before
            // any work starts.
            if (input.SizeT == 1)
            {
                throw new Exception("Can't calculate time statistics on an image with only one frame.");
            }

            if (useMask)
            {
                // The mask is indexed only by x, y and z in the voxel loop, so one mask frame
                // applies to every time point.
                if (!input.IsSizeCompatible3D(mask))
                {
                    throw new Exception("Mask is not compatible with image.");
                }
            }

            // Built in pcsList order; the Median call fills percentiles in the same order, which
            // the index i relies on.
            List<Image4DFloat> percentileImages = new List<Image4DFloat>();

            foreach (int i in pcsList)
            {
                // These images are named without the input and mask prefix used for the other
                // outputs.
                percentileImages.Add(input.CloneEmpty3D(i.ToString() + "% Percentile"));

            }

            string name;
            if (useMask)
            {
                // For example, input "scan" with mask "brain" produces names such as "scan brain
                // Mean".
                name = input.Name + " " + mask.Name + " ";
            }
            else
            {
                name = input.Name + " ";
            }

            // All ten images are allocated whatever the flags, but only the requested ones are
            // published. Voxels outside the mask are never written and keep what CloneEmpty3D
            // produced.
            Image4DFloat imMean = input.CloneEmpty3D(name + "Mean");
            Image4DFloat imMin = input.CloneEmpty3D(name + "Min");
            Image4DFloat imMax = input.CloneEmpty3D(name + "Max");
            Image4DFloat imStd = input.CloneEmpty3D(name + "Standard Deviation");
            Image4DFloat imMedian = input.CloneEmpty3D(name + "Median");
            Image4DFloat imskew = input.CloneEmpty3D(name + "Skewness (Fisher-Pearson)");
            Image4DFloat imunbiasedKurt = input.CloneEmpty3D(name + "Kurtosis Unbiased");
            Image4DFloat imaskew = input.CloneEmpty3D(name + "Skewness (Adjusted Fisher-Pearson)");
            Image4DFloat imkurt = input.CloneEmpty3D(name + "Kurtosis");
            Image4DFloat imekurt = input.CloneEmpty3D(name + "Excess Kurtosis");

            // X is the outer serial loop so progress advances one step per X column, while Z
            // columns run in parallel; each task writes only its own z, so outputs do not collide.
            for (int x = 0; x < input.SizeX; x++)
            {
                // The lambda receives the loop state so it can call Break when the node is
                // aborting.
                Parallel.For(0, input.SizeZ, (z, state) =>
                {
                    // Allocated per task and reused for every y, so parallel tasks never share the
                    // buffer.
                    float[] temporalValues = new float[input.SizeT];
                    for (int y = 0; y < input.SizeY; y++)
                    {
                        // With no mask, the short-circuit skips the mask index entirely, so a null
                        // mask is never dereferenced.
                        if (!useMask || mask[x, y, z])
                        {
                            for (int t = 0; t < input.SizeT; t++)
                            {
                                temporalValues[t] = input[x, y, z, t];
                            }

                            double median = 0;
                            // A new list for each voxel, which the Median call fills. Only entries
                            // it adds are copied into the percentile images.
                            List<double> percentiles = new List<double>();

                            // Mean and SD are also computed when skewness or kurtosis are
                            // requested, because those use them as inputs.
                            if (cMean || cKurtosis || cSkewness)
                            {
                                // The mean is stored as float, and skewness and kurtosis later
                                // read this rounded value back from imMean.
                                imMean[x, y, z] = (float)Image4DFloat.Mean(temporalValues);
                            }
                            if (cMax)
                            {
                                imMax[x, y, z] = Image4DFloat.Max(temporalValues);
                            }
                            if (cMin)
                            {
                                imMin[x, y, z] = Image4DFloat.Min(temporalValues);
                            }
                            if (cSD || cKurtosis || cSkewness)
                            {
                                imStd[x, y, z] = Image4DFloat.SD(temporalValues);
                            }
                            // Median and percentiles come from a single call, so either option
                            // triggers both.
                            if (cMedian || (calcP && pcsList.Count > 0))
                            {
                                // Median and percentiles are computed together over pcsList. When
                                // only percentiles are requested, imMedian is still filled but is
                                // published only if cMedian is set.
                                Image4DFloat.Median(temporalValues, pcsList, out median, percentiles);
                                imMedian[x, y, z] = (float)median;
                                for (int i = 0; i < percentiles.Count; i++)
                                {
                                    percentileImages[i][x, y, z] = (float)percentiles[i];
                                }
                            }
                            if (cSkewness)
                            {
                                // The mean and standard deviation are read back from their float
                                // images, so skewness uses the same rounded values that are
                                // published.
                                double temp = Image4DFloat.Skewness(temporalValues, imMean[x, y, z], imStd[x, y, z]);

                                if (double.IsNaN(temp))
                                {
                                    // NaN results are replaced by UnNum, so the output images
                                    // contain the chosen placeholder instead of NaN.
                                    imskew[x, y, z] = unNum;
                                }
                                else
                                {
                                    imskew[x, y, z] = (float)temp;
                                }

                                // Adjusted skewness is derived from the stored float skewness;
                                // where that is undefined, so is the adjusted one.
                                temp = double.IsNaN(temp) ? double.NaN : Image4DFloat.AdjustedSkewness(temporalValues, imskew[x, y, z]);

                                if (double.IsNaN(temp))
                                {
                                    imaskew[x, y, z] = unNum;
                                }
                                else
                                {
                                    imaskew[x, y, z] = (float)temp;
                                }
                            }
                            if (cKurtosis)
                            {
                                // Like skewness, kurtosis uses the float mean and standard
                                // deviation stored for this voxel.
                                double temp = Image4DFloat.Kurtosis(temporalValues, imMean[x, y, z], imStd[x, y, z]);

                                if (double.IsNaN(temp))
                                {
                                    imkurt[x, y, z] = unNum;
                                    imekurt[x, y, z] = unNum;
                                }
                                else
                                {
                                    imkurt[x, y, z] = (float)temp;
                                    // Excess kurtosis is kurtosis minus 3, the value for a normal
                                    // distribution; e.g. 4.2 gives 1.2.
                                    imekurt[x, y, z] = imkurt[x, y, z] - 3;
                                }

                                // The unbiased kurtosis is derived from the stored float kurtosis.
                                // If the kurtosis was NaN, this step is skipped and the unbiased
                                // value also becomes UnNum.
                                temp = double.IsNaN(temp) ? double.NaN : Image4DFloat.KurtosisUnbiased(temporalValues, imkurt[x, y, z]);

                                if (double.IsNaN(temp))
                                {
                                    imunbiasedKurt[x, y, z] = unNum;
                                }
                                else
                                {
                                    imunbiasedKurt[x, y, z] = (float)temp;
                                }
                            }
                        }
                    }
                    // Checked after each z column, so an abort stops new columns but finished ones
                    // keep their values.
                    if (Aborting)
                    {
                        // Break ends only this X slice's parallel loop. The outer loop still moves
                        // on to the next x, and the images are published afterwards.
                        state.Break();
                    }
                });

                // Runs after Parallel.For returns, so each step marks a fully processed X slice.
                ProgressStep();
            }

            if (cMean)
            {
                // Mean is published only when requested, even if it was computed because skewness
                // or kurtosis needed it. Standard deviation follows the same rule below.
                Outputs["Mean"].SetValue(imMean);
            }
            if (cMax)
            {
                Outputs["Max"].SetValue(imMax);
            }
            if (cMin)
            {
                Outputs["Min"].SetValue(imMin);
            }
            if (cSD)
            {
                Outputs["Standard Deviation"].SetValue(imStd);
            }
            if (cMedian)
            {
                // imMedian may hold values filled only for percentiles, but it is published only
                // under its own flag.
                Outputs["Median"].SetValue(imMedian);
            }
            if (cSkewness)
            {
                Outputs["Skewness (Fisher-Pearson)"].SetValue(imskew);
            }
            if (cSkewness)
            {
                Outputs["Skewness (Adjusted Fisher-Pearson)"].SetValue(imaskew);
            }
            if (cKurtosis)
            {
                Outputs["Kurtosis"].SetValue(imkurt);
            }
            if (cKurtosis)
            {
                Outputs["Kurtosis Unbiased"].SetValue(imunbiasedKurt);
            }
            if (cKurtosis)
            {
                Outputs["Excess Kurtosis"].SetValue(imekurt);
            }
            // If CalcP is true but pcsList is empty, no percentile outputs were declared and
            // nothing is published here.
            if (CalcP)
            {
                // j follows the position in percentileImages, which was built in pcsList order, so
                // each image goes to the output with its matching percentile.
                int j = 0;
                foreach (int i in pcsList)
                {
                    Outputs[i.ToString() + "% Percentile"].SetValue(percentileImages[j]);
                    j++;
                }
            }
        }
    }
}
