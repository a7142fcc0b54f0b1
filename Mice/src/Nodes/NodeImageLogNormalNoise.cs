/*
 * Produces a copy of a 4D float image in which each voxel is altered by a sample from
 * Mathematics.randln, called with the Mean and SD settings. The NoiseMethod decides whether the
 * sample, scaled by PreM, is added to the voxel, multiplied with it, or stored in its place.
 * Progress advances by one step per voxel.
 */
using Mice.Types;
using System.Linq;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeImageLogNormalNoise : Node
    {
        /// <summary>
        /// ty starts at Add, the enum's first member, so a new node adds noise unless the type is
        /// changed.
        /// </summary>
        double preM = 1;
        NoiseMethod ty;
        double mean;
        double sd;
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
        [DisplayName("Mean")]
        [Category("Log-Normal Distribution")]
        [Browsable(true)]
        [Description("Mean value of the noise.")]
        public double Mean
        {
            get => mean;
            set
            {
                // Any value is accepted, including zero and negatives.
                mean = value;
                Invalidate();
            }
        }
        [DisplayName("Standard Deviation")]
        [Category("Log-Normal Distribution")]
        [Browsable(true)]
        [Description("Standard deviation of the added noise.")]
        public double SD
        {
            get => sd;
            set
            {
                // Only positive values are stored; other values leave the previous deviation in
                // place.
                if (value > 0)
                {
                    sd = value;
                    Invalidate();
                }
            }
        }


        public NodeImageLogNormalNoise() : base()
        {
            Name = "Log Normal Noise";
            ToolTip = "Alter an image with lognormal distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // Set through the setters so the SD check applies and the node is invalidated.
            Mean = 0;
            SD = 1;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();
            // The empty clone is fully overwritten by whichever loop runs, so no voxel keeps an
            // undefined value.
            Image4DFloat result = input.CloneEmpty();
            SetMaxProgressSteps(input.Count);
            switch (TY)
            {
                case NoiseMethod.Add:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Unlike the sibling noise nodes, the sampler parameters never depend on
                        // the voxel; the voxel only enters through the sum.
                        result[i] = (float)(input[i] + Mathematics.randln(mean, sd) * preM);
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Multiply:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // With PreM 2, a voxel of 5 and a sample of 1.5, the result is 5 * 3 = 15.
                        result[i] = (float)(input[i] * (Mathematics.randln(mean, sd) * preM));
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Replace:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // The input values are ignored, so only the image's shape carries over.
                        result[i] = (float)(Mathematics.randln(mean, sd) * preM);
                        ProgressStep();
                    }
                    break;
            }

            Outputs["Output"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
