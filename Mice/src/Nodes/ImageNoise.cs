/*
 * Defines three graph nodes that alter a 4D float image with random values drawn per element from
 * Mathematics.randb, randc or randg. Each node reads its "Image" input, allocates a same-shaped
 * result with CloneEmpty, and walks every element index once, combining the input value with a
 * scaled sample according to the chosen NoiseMethod. The scale and distribution parameters live in
 * fields that the property setters update and then follow with Invalidate. Every numeric setter
 * rejects values of zero or less. Evaluate publishes the result on "Output", marks all outputs
 * ready, and advances progress one step per element.
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Linq;

namespace Mice.Nodes
{
    /// <summary>
    /// Noise node whose samples come from Mathematics.randb called with ShapeA and ShapeB; the
    /// constructor sets them to 2 and 5 through the properties, so they pass the same guard as user
    /// edits.
    /// </summary>
    class NodeImageBetaNoise : Node
    {
        /// <summary>
        /// Add puts the scaled sample on top of the voxel value, Multiply scales the voxel by it,
        /// and Replace discards the voxel and keeps only the scaled sample.
        /// </summary>
        public enum NoiseMethod { Add, Multiply, Replace};
        private NoiseMethod ty;
        [System.ComponentModel.DisplayName("Type")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Sets the way the noise is applied to the image.")]
        public NoiseMethod TY
        {
            get { return ty; }
            set { ty = value; Invalidate(); }
        }

        /// <summary>
        /// Factor applied to every sample before it is combined; it starts at 1, so noise is used
        /// unscaled until changed.
        /// </summary>
        double preM = 1;
        [System.ComponentModel.DisplayName("Scale")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scale of the noise, the noise is multiplied by this factor.")]
        public double PreM
        {
            get { return preM; }
            // Values of zero or below are ignored and leave the previous scale in place, so preM
            // stays positive and Invalidate is not called for a rejected value.
            set { if (value > 0) { preM = value; Invalidate(); } }
        }

        private double shapeA;
        [System.ComponentModel.DisplayName("Shape A")]
        [System.ComponentModel.Category("Beta Distribution")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Shape parameter A of the beta distribution.")]
        public double ShapeA
        {
            get { return shapeA; }
            // Same positivity guard as the scale; a rejected value keeps the old shape and does
            // not invalidate the node.
            set { if (value > 0) { shapeA = value; Invalidate(); } }
        }

        private double shapeB;
        [System.ComponentModel.DisplayName("Shape B")]
        [System.ComponentModel.Category("Beta Distribution")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Shape parameter B of the beta distribution.")]
        public double ShapeB
        {
            get { return shapeB; }
            set { if (value > 0) { shapeB = value; Invalidate(); } }
        }

        public NodeImageBetaNoise()
        {
            Name = "Beta Noise";
            ToolTip = "Alter an image with beta distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            AddInput<Image4DFloat>("Image");

            ShapeA = 2;
            ShapeB = 5;
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DFloat resultImage = inputImage.CloneEmpty();
            // One progress step per element, matching the single ProgressStep call in each loop
            // iteration whichever method is chosen.
            SetMaxProgressSteps(inputImage.Count);

            switch (TY)
            {
                case NoiseMethod.Add:
                    // t runs over every element index from 0 to Count - 1, with a separate randb
                    // call for each, so every element gets its own sample.
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        // Worked example: voxel 10, sample 0.3 and preM 2 give 10 + 0.6 = 10.6.
                        // The sum is computed in double and narrowed to float when stored.
                        resultImage[t] = (float)(inputImage[t] + Mathematics.randb(shapeA, shapeB) * preM);
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Multiply:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        // The parentheses scale the sample before multiplying: voxel 10, sample
                        // 0.3 and preM 2 give 10 * 0.6 = 6.
                        resultImage[t] = (float)(inputImage[t] * (Mathematics.randb(shapeA, shapeB) * preM));
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Replace:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        // The input value is not read here, so the output depends only on the
                        // samples: sample 0.3 with preM 2 stores 0.6.
                        resultImage[t] = (float)(Mathematics.randb(shapeA, shapeB) * preM);
                        ProgressStep();
                    }
                    break;
            }

            // The finished image is assigned to the output before the outputs are flagged ready.
            Outputs["Output"].SetValue(resultImage);

            SetAllOutputsReady();
        }
    }

    /// <summary>
    /// Noise node that uses Mathematics.randc with the integer Deg; Deg starts at 1 and, like the
    /// other parameters, accepts only positive values.
    /// </summary>
    class NodeImageChiNoise : Node
    {
        public enum NoiseMethod { Add, Multiply, Replace };
        private NoiseMethod ty;
        [System.ComponentModel.DisplayName("Type")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Sets the way the noise is applied to the image.")]
        public NoiseMethod TY
        {
            get { return ty; }
            set { ty = value; Invalidate(); }
        }

        double preM = 1;
        [System.ComponentModel.DisplayName("Scale")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scale of the noise, the noise is multiplied by this factor.")]
        public double PreM
        {
            get { return preM; }
            set { if (value > 0) { preM = value; Invalidate(); } }
        }

        private int deg;
        [System.ComponentModel.DisplayName("Degrees of Freedom")]
        [System.ComponentModel.Category("Chi Distribution")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Degrees of freedom parameter of the chi distribution.")]
        public int Deg
        {
            get { return deg; }
            // Non-positive values are ignored, so deg stays at least 1 once the constructor has
            // set it.
            set { if (value > 0) { deg = value; Invalidate(); } }
        }

        public NodeImageChiNoise()
        {
            Name = "Chi Noise";
            ToolTip = "Alter an image with chi distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            AddInput<Image4DFloat>("Image");

            Deg = 1;
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DFloat resultImage = inputImage.CloneEmpty();
            SetMaxProgressSteps(inputImage.Count);

            switch (TY)
            {
                case NoiseMethod.Add:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        // Same Add rule as the beta node, with one randc(deg) call per element.
                        resultImage[t] = (float)(inputImage[t] + Mathematics.randc(deg) * preM);
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Multiply:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        resultImage[t] = (float)(inputImage[t] * (Mathematics.randc(deg) * preM));
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Replace:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        resultImage[t] = (float)(Mathematics.randc(deg) * preM);
                        ProgressStep();
                    }
                    break;
            }

            Outputs["Output"].SetValue(resultImage);

            SetAllOutputsReady();
        }
    }

    /// <summary>
    /// Noise node that uses Mathematics.randg with Rate and Shape, both starting at 2.
    /// </summary>
    class NodeImageGammaNoise : Node
    {
        public enum NoiseMethod { Add, Multiply, Replace };
        private NoiseMethod ty;
        [System.ComponentModel.DisplayName("Type")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Sets the way the noise is applied to the image.")]
        public NoiseMethod TY
        {
            get { return ty; }
            set { ty = value; Invalidate(); }
        }

        double preM = 1;
        [System.ComponentModel.DisplayName("Scale")]
        [System.ComponentModel.Category("Noise")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The scale of the noise, the noise is multiplied by this factor.")]
        public double PreM
        {
            get { return preM; }
            set { if (value > 0) { preM = value; Invalidate(); } }
        }

        private double shape;
        [System.ComponentModel.DisplayName("Shape")]
        [System.ComponentModel.Category("Gamma Distribution")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Shape parameter of the gamma distribution.")]
        public double Shape
        {
            get { return shape; }
            set { if (value > 0) { shape = value; Invalidate(); } }
        }

        private double rate;
        [System.ComponentModel.DisplayName("Rate")]
        [System.ComponentModel.Category("Gamma Distribution")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Rate parameter of the gamma distribution.")]
        public double Rate
        {
            get { return rate; }
            set { if (value > 0) { rate = value; Invalidate(); } }
        }

        public NodeImageGammaNoise()
        {
            Name = "Gamma Noise";
            ToolTip = "Alter an image with gamma distributed noise.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            AddInput<Image4DFloat>("Image");

            // The constructor writes the fields directly rather than through Shape and Rate, so no
            // Invalidate is raised here. Both values still satisfy the positivity rule that the
            // setters enforce.
            shape = 2;
            rate = 2;
        }

        public override void Evaluate()
        {
            Image4DFloat inputImage = Inputs["Image"].GetValue<Image4DFloat>();

            Image4DFloat resultImage = inputImage.CloneEmpty();
            SetMaxProgressSteps(inputImage.Count);

            switch (TY)
            {
                case NoiseMethod.Add:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        // randg receives rate first and shape second, and the same order is used
                        // in all three branches.
                        resultImage[t] = (float)(inputImage[t] + Mathematics.randg(rate, shape) * preM);
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Multiply:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        resultImage[t] = (float)(inputImage[t] * (Mathematics.randg(rate, shape) * preM));
                        ProgressStep();
                    }
                    break;
                case NoiseMethod.Replace:
                    for (int t = 0; t < inputImage.Count; t++)
                    {
                        resultImage[t] = (float)(Mathematics.randg(rate, shape) * preM);
                        ProgressStep();
                    }
                    break;
            }

            Outputs["Output"].SetValue(resultImage);

            SetAllOutputsReady();
        }
    }
}
