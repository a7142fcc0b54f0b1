/*
 * Fits each voxel's contrast-agent concentration curve to a Kety model with a linear estimator and
 * produces per-voxel Ktrans, ve and vp volumes. Evaluate first validates the inputs: at least
 * three frames, a curve titled "AIF" with one sample per frame, and an optional mask of matching
 * 3D size. It then turns the AIF into time and concentration vectors. Voxels are split into one
 * contiguous block per processor core. Each block gets its own estimator, and results go into
 * shared output images at distinct indices.
 */
using Extreme.Mathematics;
using Mice.Types;
using Mice.Utility.Application;
using System;
using System.ComponentModel;
using System.Threading.Tasks;

namespace Mice.Nodes
{
    internal class NodeLinearKetyEstimator : Node
    {

        /// <summary>
        /// Model handed to every estimator; Extended by default, and changing it through the
        /// property invalidates the node.
        /// </summary>
        private KetyModel ModelSelection;
        /// <summary>
        /// Value the estimator is given for fits that fail; 0 by default.
        /// </summary>
        private float UndefinedValue;

        #region Parameters

        [DisplayName("Kety Model")]
        [Category("Model")]
        [Browsable(true)]
        [Description("Use Normal for the two parameter model and Extended for the 3 parameter model.")]
        public KetyModel Model
        {
            get { return this.ModelSelection; }
            set { this.ModelSelection = value; Invalidate(); }
        }
        [DisplayName("Set undefined values to")]
        [Category("Model")]
        [Browsable(true)]
        [Description("Undefined values (failed fits) are set to this value.")]
        public float undefValue
        {
            get { return this.UndefinedValue; }
            set { this.UndefinedValue = value; Invalidate(); }
        }
        #endregion

        public NodeLinearKetyEstimator() : base()
        {
            Name = "Kety";
            Description = "Linear Kety Estimator";
            NodeVersion = "0.1";

            ToolTip = "Fit a contrast agent concentration (CA) curve to the Kety Model (also known as the Tofts model). Both 2 and 3 parameter models can be used. In the three parameter model CA residing in the vascular compartment is included in the model. To select model, use 'Normal' or 'Extended' for the two and three parameter models, respectively." +
                "Three inputs can be used. An image with CA concentation (in milli molar) and an AIF is required. To speed up the calculations a mask can be used to reduce the region where the analysis is performed to a part of the image. A linear least squares method is used for the fitting.";
            References.Add("Murase K. Efficient method for calculating kinetic parameters using T1-weighted dynamic contrast-enhanced magnetic resonance imaging. Magn Reson Med 2004;51:858–862");

            this.AddInput<Image4DFloat>("CA");
            this.AddInput<CurveCollection>("AIF");
            this.AddInputOptional<Image4DBool>("Mask");

            this.AddOutput<Image4DFloat>("Ktrans");
            this.AddOutput<Image4DFloat>("ve");
            this.AddOutput<Image4DFloat>("vp");

            this.ModelSelection = KetyModel.Extended;
            this.UndefinedValue = 0;
        }

        public override void Evaluate()
        {
            var CA = Inputs["CA"].GetValue<Image4DFloat>();
            var AIF = Inputs["AIF"].GetValue<CurveCollection>();
            var useMask = Inputs["Mask"].HasConnectedNodes();
            Image4DBool Mask = null;

            // Validate data and get AIF time series
            if (CA.SizeT < 3)
            {
                throw new Exception("The CA data must contain atleast 3 time points.");
            }
            Curve AIFcurve = null;
            // Only the first curve whose title is exactly "AIF" is used; any other curves in the
            // collection are ignored.
            foreach (var curve in AIF.Curves)
            {
                if (curve.Title == "AIF")
                {
                    AIFcurve = curve;
                    break;
                }
            }
            if (AIFcurve == null)
            {
                throw new Exception("No AIF was avaiable. One curve labelled AIF must be supplied.");
            }
            // Each AIF sample is paired with one CA frame in the fit, so the counts must be equal.
            if (AIFcurve.Points.Count != CA.SizeT)
            {
                throw new Exception("The AIF and the dynamic data must have the same number of (temporal) samples.");
            }
            if (useMask)
            {
                Mask = Inputs["Mask"].GetValue<Image4DBool>();
                if (!Mask.IsSizeCompatible3D(CA))
                {
                    throw new Exception("The mask and CA concetraion data must be of the same size.");
                }
            }

            // Outputs are single volumes with the CA geometry; voxels skipped by the mask are left
            // as CloneEmpty3D created them.
            Image4DFloat Ktrans = CA.CloneEmpty3D("Ktrans");
            Image4DFloat ve = CA.CloneEmpty3D("ve");
            Image4DFloat vp = null;

            // vp is created even for the Normal model, so all three outputs are always set.
            vp = CA.CloneEmpty3D("vp");
            


            // AIF X values become the time vector and Y values the plasma concentration, with no
            // unit conversion here.
            Vector<double> Cp_vector = Vector.Create<double>(AIFcurve.Points.Count);
            Vector<double> t = Vector.Create<double>(AIFcurve.Points.Count);
            for (int i = 0; i < t.Count; i++)
            {
                Cp_vector[i] = AIFcurve.Points[i].Y;
                t[i] = AIFcurve.Points[i].X;
            }



            SetMaxProgressSteps(CA.CountVolume); 
            var nCores = Environment.ProcessorCount;
            // Ceiling division so the blocks cover every voxel. For example, 10 voxels on 4 cores
            // gives blockSize 3 and blocks 0–2, 3–5, 6–8 and 9, and the CountVolume bound trims
            // the last one.
            var blockSize = (CA.CountVolume + nCores - 1) / nCores;

            Parallel.For(0, nCores, (iBlock, state) =>
            {
                // One estimator per block, so no estimator instance is shared between threads.
                var KetyEngine = new LinearKetyModelEstimator(Model, t, Cp_vector, UndefinedValue);
                for (int i = (iBlock * blockSize); i < (iBlock + 1) * blockSize && i < CA.CountVolume; i++)
                {
                    // Progress counts every voxel, masked or not, matching the CountVolume maximum
                    // set above.
                    ProgressStep();

                    // The mask is indexed with the same volume index i as the CA image.
                    if (!useMask || Mask[i]) // Run if no mask is supplied or the mask is set to true
                    {

                        // The voxel's concentration across all frames, which the estimator fits
                        // against t and Cp_vector.
                        var CAVoxel = (Vector<double>)CA.GetVoxelTimeVector(i);
                        var res = KetyEngine.Estimate(CAVoxel);

                        Ktrans[i] = (float)res.Ktrans;
                        ve[i] = (float)res.ve;
                        vp[i] = (float)res.vp;

                        // Abort is checked only after a fitted voxel. Break stops blocks with
                        // higher index from starting, but it does not leave this inner loop.
                        if (Aborting) { state.Break(); }
                    }
                }
            });

            // Outputs are stored after the loop returns, including after an abort.
            this.Outputs["Ktrans"].SetValue(Ktrans);
            this.Outputs["ve"].SetValue(ve);
            this.Outputs["vp"].SetValue(vp);

            SetAllOutputsReady();
        }
    }
}
