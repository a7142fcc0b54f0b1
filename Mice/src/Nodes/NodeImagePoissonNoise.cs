/*
 * Produces a copy of a 4D float image in which each voxel is altered by a sample from
 * Mathematics.randp. The NoiseMethod selects whether the sample, multiplied by PreM, is added to
 * the voxel, multiplied with it, or stored in its place. The sampler receives either the fixed
 * Lambda or, when UseM is set, the voxel value itself. In that mode the first voxel that is zero
 * or negative stops the evaluation with an exception. Progress advances by one step per voxel.
 */
using Mice.Types;
using System.Linq;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImagePoissonNoise : Node
    {
        /// <summary>
        /// preM starts at 1, ty at Add (the enum's first member) and useM at false.
        /// </summary>
        double preM = 1;
        NoiseMethod ty;
        /// <summary>
        /// Set to 4 by the constructor through the Lambda setter, so it is positive from the start.
        /// </summary>
        double lambda;
        bool useM;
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
                if (value > 0)
                {
                    preM = value;
                    Invalidate();
                }
            }
        }
        [DisplayName("Lambda")]
        [Category("Poisson Distribution")]
        [Browsable(true)]
        [Description("Lambda parameter of the poisson distribution.")]
        public double Lambda
        {
            get => lambda;
            set
            {
                // Zero and negatives are ignored, so the fixed lambda handed to randp is always
                // above zero.
                if (value > 0)
                {
                    lambda = value;
                    Invalidate();
                }
            }
        }
        [DisplayName("Value As Lambda")]
        [Category("Poisson Distribution")]
        [Browsable(true)]
        [Description("Use each voxel value as lambda for the distribution.")]
        public bool UseM
        {
            get => useM;
            set
            {
                // With this on, each voxel becomes the lambda, and the per-voxel check in Evaluate
                // takes over from the setter's positivity rule.
                useM = value;
                Invalidate();
            }
        }

        public NodeImagePoissonNoise() : base()
        {
            Name = "Poisson Noise";
            ToolTip = "Alter an image with poisson distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // Only Lambda is set here; the remaining settings keep their field defaults.
            Lambda = 4;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat result = input.CloneEmpty();
            // One step per voxel; an exception in the UseM branches ends the run before every step
            // has been reported.
            SetMaxProgressSteps(input.Count);
            switch (TY)
            {
                case NoiseMethod.Add:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Example: voxel 10, sample 3, PreM 0.5 gives 11.5.
                            result[i] = (float)(input[i] + Mathematics.randp(lambda) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The voxel is checked before sampling so no non-positive lambda
                            // reaches randp. A single such voxel anywhere in the image stops the
                            // node, and no output is set.
                            if (input[i] <= 0)
                                throw new System.Exception("Values <= 0 are not valid for the lambda parameter.");
                            result[i] = (float)(input[i] + Mathematics.randp(input[i]) * preM);
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Multiply:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // A sample of zero turns the voxel into zero, because the sample is a
                            // factor here.
                            result[i] = (float)(input[i] * (Mathematics.randp(lambda) * preM));
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            if (input[i] <= 0)
                                throw new System.Exception("Values <= 0 are not valid for the lambda parameter.");
                            // For a voxel of 2 with a sample of 3 and PreM 1, the result is 2 * 3
                            // = 6.
                            result[i] = (float)(input[i] * (Mathematics.randp(input[i]) * preM));
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Replace:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The input values are not read, so the result is filled with scaled
                            // samples only.
                            result[i] = (float)(Mathematics.randp(lambda) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Same guard as in Add, because the voxel is passed to randp as the
                            // lambda.
                            if (input[i] <= 0)
                                throw new System.Exception("Values <= 0 are not valid for the lambda parameter.");
                            result[i] = (float)(Mathematics.randp(input[i]) * preM);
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
