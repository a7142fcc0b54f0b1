/*
 * Predicts a CT image from water and fat Dixon MR images using a network run through
 * PythonProcessor. Both inputs are resampled to 192×192 in-plane while keeping their slice count.
 * Each is then rescaled linearly with a fixed offset and slope. A Python script stacks water and
 * fat along the last axis and predicts one slice at a time with the model named by networkId. The
 * returned image is multiplied by 1024 and published as the CT output.
 */
using Kitware.VTK;
using Mice.Utility.Python;
using Mice.Types;
using Mice.Utility.ITK;
using Rennovia.Licensing;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Generates a syntetic CT image using a t1-weighted dixon sequence using water and fat MR images.
    /// </summary>
    class NodeSynCTDixonWF : Node
    {
        #region Properties

        public enum NoiseMethod
        {
            Add,
            Multiply,
            Replace
        }

        private ITKEnumHelper.ResampleInterpolatorType interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear;
        [DisplayName("Interpolator")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Specifies which interpolation method should be used for the resampling. Default is Linear interpolation.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get
            {
                return interpolator;
            }
            set
            {
                interpolator = value;
                Invalidate();
            }
        }
        #endregion
        //networkId
        string networkId = "UNet_dixon_water_fat_192_192_vanilla";
        public NodeSynCTDixonWF()
        {
            this.Name = "Syntetic CT";
            this.ToolTip = "Generates a syntetic CT image using a t1-weighted dixon sequence using water and fat MR images.";
            this.NodeVersion = "0.1";

            this.AddOutput<Types.Image4DFloat>("CT");

            this.AddInput<Types.Image4DFloat>("Water");
            this.AddInput<Types.Image4DFloat>("Fat");

            this.AllowInMenu = false;
        }

        /// <summary>
        /// Executes this node
        /// </summary>
        public override void Evaluate()
        {
            List<string> s = new List<string>();
            s.Add("import nethin.models as models");
            s.Add("import nethin.layers as layers");
            // Axis 2 (the slice axis) moves to the front, so each slice becomes one batch entry.
            s.Add("W = np.transpose(water.matrix, axes=[2, 0, 1, 3])");
            s.Add("F = np.transpose(fat.matrix, axes=[2, 0, 1, 3])");
            // np.concatenate requires water and fat to match in every other axis, so both must
            // have the same slice and time counts.
            s.Add("data = np.concatenate([W, F], axis=3)");
            s.Add("output = water.clone_empty('float')");
            s.Add("for i in range(data.shape[0]):");
            // data[[i]] keeps a batch dimension of 1, and each prediction fills slice i of the
            // output.
            s.Add("    output.matrix[:, :, i, :] = model.predict_on_batch(data[[i], :, :, :])");
            var water = Inputs["Water"].GetValue<Image4DFloat>();
            var fat = Inputs["Fat"].GetValue<Image4DFloat>();
            // Resamples in-plane only; the slice count is unchanged.
            water = Image4D.Resample(water, 192, 192, water.SizeZ, Interpolator);
            fat = Image4D.Resample(fat, 192, 192, fat.SizeZ, Interpolator);

            // 0.0004 is 1/2500, so water values map as (v − 2500)/2500: 2500 → 0 and 5000 → 1.
            double slope = 0.0004;
            for (int i = 0; i < water.Count; i++)
            {
                water[i] =(float)( (water[i] - 2500.0) * slope);
            }
            // 1/2850, so fat is mapped the same way with 2850: 2850 → 0 and 5700 → 1.
            slope = 0.0003508771929824561;
            for (int i = 0; i < fat.Count; i++)
            {
                fat[i] = (float)((fat[i] - 2850.0) * slope);
            }
            // The script reads variables called water and fat, which match the names set here.
            water.Name = "water";
            fat.Name = "fat";
            List<Image4DFloat> inputs = new List<Image4DFloat> { water, fat };
            List<string> outputs = new List<string> { "output" };
            // Takes the first returned image, the one produced for the single requested output
            // variable.
            Image4DFloat result = PythonProcessor.RunNetwork(s.ToArray(), networkId, this.ID.ToString(), inputs, outputs, this)[0];
            result.Name = "Syntetic CT";
            for (int i = 0; i < result.Count; i++)
            {
                // Scales the network output by 1024 before publishing.
                result[i] *= 1024;
            }
            Outputs["CT"].SetValue(result);
            this.SetAllOutputsReady();
        }
    }
}
