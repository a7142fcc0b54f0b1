/*
 * Produces a copy of a 4D float image in which each voxel is altered by a sample from
 * Mathematics.randr, which takes v and Sigma. The NoiseMethod decides whether the sample,
 * multiplied by PreM, is added to the voxel, multiplied with it, or used in its place. The first
 * argument to randr is either the fixed V or, when UseM is set, the voxel's own value. Progress
 * advances by one step per voxel.
 */
using System;
using System.Linq;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeImageRicianNoise : Node
    {
        /// <summary>
        /// preM starts at 1, ty at Add (the enum's first member), and useM at false.
        /// </summary>
        double preM = 1;
        NoiseMethod ty;
        /// <summary>
        /// Passed as the first argument of randr; the constructor sets it to 0.
        /// </summary>
        double v;
        double scale;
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
                // Non-positive factors are ignored and do not invalidate the node.
                if (value > 0)
                {
                    preM = value;
                    Invalidate();
                }
            }
        }
        [DisplayName("v")]
        [Category("Rician Distribution")]
        [Browsable(true)]
        [Description("Distance between the reference point and the center of the bivariate distribution.")]
        public double V
        {
            get => v;
            set
            {
                // No range check is applied, so negative values are stored as well; the value is
                // used only while UseM is false.
                v = value;
                Invalidate();
            }
        }
        [DisplayName("Sigma")]
        [Category("Rician Distribution")]
        [Browsable(true)]
        [Description("Scale.")]
        public double Scale
        {
            get => scale;
            set
            {
                // Only positive sigmas are stored; other values leave the previous one in place.
                if (value > 0)
                {
                    scale = value;
                    Invalidate();
                }
            }
        }
    
        [DisplayName("Value As v")]
        [Category("Rician Distribution")]
        [Browsable(true)]
        [Description("Use each voxel value as v for the distribution.")]
        public bool UseM
        {
            get => useM;
            set
            {
                useM = value;
                Invalidate();
            }
        }

        public NodeImageRicianNoise() : base()
        {
            Name = "Rician Noise";
            ToolTip = "Alter an image with rician distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");
            AddInput<Image4DFloat>("Image");

            // Both values go through their setters; with V at 0, randr is called with a zero first
            // argument until V or UseM is changed.
            V = 0;
            Scale = 1;
        }

        public override void Evaluate()
        {
            Image4DFloat input = Inputs["Image"].GetValue<Image4DFloat>();
            Image4DFloat result = input.CloneEmpty();
            // The progress total is the voxel count, advanced once per loop iteration below.
            SetMaxProgressSteps(input.Count);
            switch (TY)
            {
                case NoiseMethod.Add:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Example: voxel 10, sample 1.2, PreM 2 gives 12.4.
                            result[i] = (float)(input[i] + Mathematics.randr(v, scale) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The voxel is passed as v, so the added sample depends on each
                            // voxel's own value as well as on Sigma.
                            result[i] = (float)(input[i] + Mathematics.randr(input[i], scale) * preM);
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Multiply:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The voxel is scaled by the sample times PreM; a voxel of 4 with a
                            // sample of 0.5 and PreM 1 gives 2.
                            result[i] = (float)(input[i] * (Mathematics.randr(v, scale) * preM));
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // Both the factor's first parameter and the value being scaled come
                            // from the same voxel.
                            result[i] = (float)(input[i] * (Mathematics.randr(input[i], scale) * preM));
                            ProgressStep();
                        }
                    }
                    break;
                case NoiseMethod.Replace:
                    if (!useM)
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The input values are not read; only the shape of the clone carries
                            // over.
                            result[i] = (float)(Mathematics.randr(v, scale) * preM);
                            ProgressStep();
                        }
                    }
                    else
                    {
                        for (int i = 0; i < input.Count; i++)
                        {
                            // The output keeps the input only through the v passed to randr, not
                            // through the voxel value itself.
                            result[i] = (float)(Mathematics.randr(input[i], scale) * preM);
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
