/*
 * Produces a copy of a 4D float image in which every voxel is altered by a sample from
 * Mathematics.randl. The sample is either added to the voxel, multiplied with it, or used in its
 * place, depending on the chosen NoiseMethod. The location passed to the sampler is either the
 * fixed Loc value or the voxel's own value when UseM is set. In every case the sample is
 * multiplied by PreM first. Progress advances by one step per voxel.
 */
using Mice.Types;
using System.Linq;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImageLaplaceNoise : Node
    {
        /// <summary>
        /// The scale factor defaults to 1; ty starts at Add because that is the enum's first
        /// member, and useM starts false.
        /// </summary>
        double preM = 1;
        NoiseMethod ty;
        double loc;
        double scale;
        bool useM;
        /// <summary>
        /// Selects how each sample is combined with the voxel: Add gives voxel + sample, Multiply
        /// gives voxel * sample, and Replace gives the sample alone.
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
                // Zero and negatives are ignored, so a scale factor can never flip the sign of the
                // noise or remove it.
                if (value > 0)
                {
                    preM = value;
                    Invalidate();
                }
            }
        }
        [DisplayName("Location")]
        [Category("Laplace Distribution")]
        [Browsable(true)]
        [Description("Location parameter of the laplace distribution.")]
        public double Loc
        {
            get => loc;
            set
            {
                // Any value is accepted, negatives included; it is only used while UseM is false.
                loc = value;
                Invalidate();
            }
        }
        [DisplayName("Laplace Scale")]
        [Category("Laplace Distribution")]
        [Browsable(true)]
        [Description("Scale parameter of the laplace distribution.")]
        public double Scale
        {
            get => scale;
            set
            {
                // Only positive values are kept; the constructor sets 2 through this setter.
                if (value > 0)
                {
                    scale = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Value As Location")]
        [Category("Laplace Distribution")]
        [Browsable(true)]
        [Description("Use each voxel value as location for the distribution.")]
        public bool UseM
        {
            get => useM;
            set
            {
                useM = value;
                Invalidate();
            }
        }

        public NodeImageLaplaceNoise() : base()
        {
            Name = "Laplace Noise";
            ToolTip = "Alter an image with laplace distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // Loc and Scale are set through their setters so both are checked and invalidate the
            // node; PreM, TY and UseM keep their field defaults.
            Loc = 0;
            Scale = 2;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();
            // The result has the input's shape, and every voxel is overwritten by one of the loops
            // below.
            Image4DFloat result = input.CloneEmpty();
            // One progress step per voxel, matching the single ProgressStep call in each loop
            // iteration.
            SetMaxProgressSteps(input.Count);
            switch (TY)
            {
                case NoiseMethod.Add:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Example: voxel 10, sample -1.5, PreM 1 gives 8.5.
                            result[i] = (float)(input[i] + Mathematics.randl(loc, scale) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The voxel value is passed as the location, so the sample is drawn
                            // around the voxel's own value before it is added to that value again.
                            result[i] = (float)(input[i] + Mathematics.randl(input[i], scale) * preM);
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Multiply:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The sample is scaled before the product; for example, voxel 10,
                            // sample 1.5 and PreM 2 give 10 * 3 = 30.
                            result[i] = (float)(input[i] * (Mathematics.randl(loc, scale) * preM));
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            result[i] = (float)(input[i] * (Mathematics.randl(input[i], scale) * preM));
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Replace:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The input values are not read here; only the sampled value times
                            // PreM is stored.
                            result[i] = (float)(Mathematics.randl(loc, scale) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // This is the only Replace branch that still depends on the input,
                            // through the location passed to the sampler.
                            result[i] = (float)(Mathematics.randl(input[i], scale) * preM);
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
