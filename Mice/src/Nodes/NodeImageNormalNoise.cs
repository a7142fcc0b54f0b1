/*
 * Produces a copy of a 4D float image in which each voxel is altered by a sample from
 * Mathematics.randn. The NoiseMethod selects whether the sample, multiplied by PreM, is added to
 * the voxel, multiplied with it, or replaces it. The sampler is given either the fixed Mean or,
 * when UseM is set, the voxel's own value, together with SD in both cases. Progress advances by
 * one step per voxel.
 */
using Mice.Types;
using System.Linq;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImageNormalNoise : Node
    {
        /// <summary>
        /// preM starts at 1 so samples are used unscaled; useM starts false, so the fixed Mean is
        /// used.
        /// </summary>
        double preM = 1;
        NoiseMethod ty;
        double mean;
        double sd;
        bool useM;
        /// <summary>
        /// Add gives voxel + scaled sample, Multiply gives voxel * scaled sample, and Replace gives
        /// the scaled sample alone.
        /// </summary>
        public enum NoiseMethod
        {
            Add,
            Multiply,
            Replace,
        }

        [DisplayName("Type")]
        [Category("Noise")]
        [Browsable(true)]
        [Description("Sets the way the noise is applied to the image.")]
        public NoiseMethod TY
        {
            get => ty;
            set
            {
                ty = value;
                Invalidate();
            }
        }

        [DisplayName("Scale")]
        [Category("Noise")]
        [Browsable(true)]
        [Description("The scale of the noise, the noise is multiplied by this factor.")]
        public double PreM
        {
            get => preM;
            set
            {
                // Non-positive values are ignored silently, so the factor stays above zero.
                if (value > 0)
                {
                    preM = value;
                    Invalidate();
                }
            }
        }
        [DisplayName("Mean")]
        [Category("Normal Distribution")]
        [Browsable(true)]
        [Description("Mean value of the noise.")]
        public double Mean
        {
            get => mean;
            set
            {
                // Any value is accepted; it is only used while UseM is false.
                mean = value;
                Invalidate();
            }
        }
        [DisplayName("Standard Deviation")]
        [Category("Normal Distribution")]
        [Browsable(true)]
        [Description("Standard deviation of the added noise.")]
        public double SD
        {
            get => sd;
            set
            {
                // Only positive values are kept; a rejected value does not invalidate the node.
                if (value > 0)
                {
                    sd = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Value As Mean")]
        [Category("Normal Distribution")]
        [Browsable(true)]
        [Description("Use each voxel value as mean for the distribution.")]
        public bool UseM
        {
            get => useM;
            set
            {
                useM = value;
                Invalidate();
            }
        }

        public NodeImageNormalNoise() : base()
        {
            Name = "Normal Noise";
            ToolTip = "Alter an image with normally distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // Both go through their setters; TY, PreM and UseM keep their field defaults.
            Mean = 0;
            SD = 1;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat result = input.CloneEmpty();
            // The progress step count equals the voxel count, matching one ProgressStep per loop
            // iteration.
            SetMaxProgressSteps(input.Count);
            switch (TY)
            {
                case NoiseMethod.Add:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Example: voxel 4, sample 0.5, PreM 2 gives 4 + 1 = 5.
                            result[i] = (float)(input[i] + Mathematics.randn(mean, sd) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The voxel is used both as the mean and as the base value, so the
                            // result is centred near twice the voxel rather than near the voxel
                            // itself.
                            result[i] = (float)(input[i] + Mathematics.randn(input[i], sd) * preM);
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Multiply:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // A sample near zero drives the voxel towards zero, because the noise
                            // is a factor here rather than an offset.
                            result[i] = (float)(input[i] * (Mathematics.randn(mean, sd) * preM));
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The factor is drawn around the voxel's own value, so a voxel of 3
                            // with a sample of 3 and PreM 1 becomes 9.
                            result[i] = (float)(input[i] * (Mathematics.randn(input[i], sd) * preM));
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Replace:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The input values are not read, so the output holds pure noise in the
                            // input's shape.
                            result[i] = (float)(Mathematics.randn(mean, sd) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Only the mean depends on the input; the voxel value is not kept in
                            // the result.
                            result[i] = (float)(Mathematics.randn(input[i], sd) * preM);
                            ProgressStep();
                        }
                    }
                    break;
            }

            Outputs["Output"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
