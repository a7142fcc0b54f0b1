/*
 * Computes T1 and S0 maps from a set of inversion-recovery images that differ in inversion time.
 * CalcIR checks that the images share a size and carry inversion time, TR and flip angle metadata.
 * TR and flip angle must be equal across images, and so must echo time when every image has it.
 * The inversion times are then collected into a vector. Each voxel's signal across the images is
 * fitted in parallel by VoxelWorkerT1IR, and only converged fits with T1 between 0 and 10000 are
 * written.
 */
using Extreme.Mathematics;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    internal class NodeT1IR : Node
    {
        #region enums
        /// <summary>
        /// Chooses the signal model that the per-voxel fit uses; the node only stores it and
        /// forwards it to VoxelWorkerT1IR.
        /// </summary>
        public enum SignalModel
        {
            Real,

            Magnitude,
        }
        #endregion

        /// <summary>
        /// The constructor never sets this field, so the default is Real, the first enum member.
        /// </summary>
        private SignalModel model;

        #region Model parameters
        [DisplayName("Model")]
        [Category("Signal Model")]
        [Browsable(true)]
        [Description("Selects the model to use.")]
        public SignalModel Model
        {
            get { return this.model; }
            set { this.model = value; Invalidate(); }
        }
        #endregion

        public NodeT1IR() : base()
        {
            Name = "T1 IR";
            NodeVersion = "0.1";

            ToolTip = "Calculates a T1 map using spin echo inversion recovery (IR) data. " +
                "Atleast two images are required, however, more images are advised if a larger range of T1 values are expected. " +
                "Inversion times, inversion flip angle (FA) and repetition time (TR) are detected automatically and it is required that the FA and TR is the same in all images." +
                " An optional mask can also be provided to limit the calculations to a region." +
                "<br><br>Produces a T1 map[ms], and S0 which is a proton and T2 weighted image. " +
                "The parameter values are obtained by fitting the data to the signal equation:" +
                "<br><br>S = S0*(1–(1-cos(FA))*exp(-T1/TI)+exp(-TR/T1))";
            References.Add("P. A. Gowland and V. L. Stevenson, “T1: the longitudinal relaxation time,” in Quantitative MRI of the brain: Measuring changes caused by disease, P. S. Tofts, Ed. Chichester: Wiley, 2003, pp. 111–41.");

            AddOutput<Image4DFloat>("T1");
            AddOutput<Image4DFloat>("S0");

            AddInputMulti<Image4DFloat>("Dataset", 2);
            AddInputOptional<Image4DBool>("Mask");
        }

        public override void Evaluate()
        {
            // Each connected dataset is one inversion time, and the list order fixes the order of
            // the TI values.
            var inputs = Inputs["Dataset"].GetValues<Image4DFloat>();

            CalcIR(inputs);

            SetAllOutputsReady();
        }

        private void CalcIR(List<Image4DFloat> inputs)
        {
            // Placeholder replaced when a mask is connected; otherwise it is never indexed,
            // because useMask guards every access.
            Image4DBool mask = new Image4DBool();
            var useMask = Inputs["Mask"].HasConnectedNodes();

            // Check for equal matrix size
            if (!inputs[0].IsSizeCompatible4D(inputs))
            {
                throw new Exception("Matrix sizes are not compatible.");
            }
            // One image without EchoTime clears this flag, which then skips the echo-time equality
            // check for every image.
            var echoTimePresent = true;
            // Check for all mandatory metadata
            foreach (var image in inputs)
            {
                if (!image.Metadata.Contains("InversionTime"))
                {
                    throw new Exception("Inversion time missing for image: " + image.Name);
                }
                if (!(image.Metadata.Contains("RepetitionTime")))
                {
                    throw new Exception("Repetition time missing for image: " + image.Name);
                }
                if (!(image.Metadata.Contains("FlipAngle")))
                {
                    throw new Exception("Flip angle missing for image: " + image.Name);
                }
                if (!(image.Metadata.Contains("EchoTime")))
                {
                    echoTimePresent = false;
                    Log("Echo time missing for image: " + image.Name + ", assuming equal echo times for all images.");
                }
            }

            // Reference values come from the first image; the loop below requires every image to
            // match them exactly.
            var TR = inputs[0].Metadata.GetValue<double>("RepetitionTime");
            var FlipAngle = inputs[0].Metadata.GetValue<double>("FlipAngle");

            // TE only serves the equality check and is 0 when that check is skipped.
            var TE = echoTimePresent ? inputs[0].Metadata.GetValue<double>("EchoTime") : 0.0;

            // Check if properties are all the same
            foreach (var image in inputs)
            {
                // Exact floating-point comparison, so values that differ only by rounding are
                // still rejected.
                if (image.Metadata.GetValue<double>("RepetitionTime") != TR)
                {
                    throw new Exception("Repetition time is not the same for all images");
                }
                if (image.Metadata.GetValue<double>("FlipAngle") != FlipAngle)
                {
                    throw new Exception("Flip angle is not the same for all images");
                }
                if (echoTimePresent)
                {
                    if(image.Metadata.GetValue<double>("EchoTime") != TE)
                    {
                        throw new Exception("Echo time is not the same for all images");
                    }
                }
            }

            // Validate mask
            if (useMask)
            {
                mask = Inputs["Mask"].GetValue<Image4DBool>();
                // The mask must match the full 4D size of the first image, because it is indexed
                // with the same flat voxel index.
                if (!(mask.IsSizeCompatible4D(inputs[0])))
                {
                    throw new Exception("Mask size not compatible with image data.");
                }
                useMask = true;
            }

            // Create result images
            Image4DFloat resultT1 = inputs[0].CloneEmpty("T1");
            // Both maps are full-size copies of the first image; voxels that are skipped or
            // rejected keep the values CloneEmpty created.
            Image4DFloat resultS0 = inputs[0].CloneEmpty("S0");

            var nS = inputs.Count;
            // Inversion times in input order, aligned with the signal samples of each voxel.
            var TI = Vector.Create<double>(nS);

            for (int i = 0; i < nS; i++)
            {
                TI[i] = inputs[i].Metadata.GetValue<double>("InversionTime");
            }

            Log("Processing " + inputs.Count.ToString() + " images with parameters: ");
            Log("TR: " + TR.ToString() + " ms");
            Log("FA: " + FlipAngle.ToString() + "°");
            Log("TI: " + TI.ToString() + " ms");

            // One progress step per element of the result image.
            SetMaxProgressSteps(resultT1.Count);

            // Go trough each voxel in each 3D volume
            Parallel.For(0, resultT1.Count, (i, state) =>
            {
                // Create a vector for the thedata at position (x,y,z), different images in the series are on the time dimension
                var sig = Vector.Create<double>(nS);
                // measured stays false when every sample is zero, so all-zero voxels are not
                // fitted.
                var measured = false;

                for (int jt = 0; jt < nS; jt++)
                {
                    // Element i of image jt, so every image is sampled at the same flat position.
                    sig[jt] = inputs[jt][i];
                    if (!measured && sig[jt] != 0) { measured = true; }
                }

                // Check mask
                if (useMask && !mask[i])
                {
                    // The mask overrides the signal check; masked-out voxels are never fitted.
                    measured = false;
                }

                if (measured)
                {
                    // T1 map
                    VoxelWorkerT1IR FitObject = new VoxelWorkerT1IR(sig, TI, FlipAngle, TR, Model);
                    FitObject.Run();

                    // Only converged fits with 0 < T1 < 10000 are stored. A T1 of 12000, for
                    // example, is dropped and the voxel keeps its initial value. S1 from the fit
                    // is written to the S0 map.
                    if (FitObject.status == AlgorithmStatus.Converged && FitObject.T1 < 10000 && FitObject.T1 > 0)
                    {
                        resultT1[i] = (float)FitObject.T1;
                        resultS0[i] = (float)FitObject.S1;
                    }
                }
                // Break stops iterations with higher index from starting; this iteration still
                // reports its progress step.
                if (Aborting) { state.Break(); }
                ProgressStep();
            });
            // Outputs are stored once the loop returns, including after an abort.
            Outputs["T1"].SetValue(resultT1);
            Outputs["S0"].SetValue(resultS0);
        }
    }

}
