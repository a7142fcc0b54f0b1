/*
 * 2D convolution layer node that holds the Keras convolution settings, each shown as a browsable
 * property under Settings, and turns them into generated code. Setters for the numeric settings
 * accept only positive values and silently keep the old one otherwise; every accepted change calls
 * Invalidate. For the Keras backend it emits an import of keras.layers, a line constructing
 * keras.layers.Convolution2D from the settings, and a line applying it to the tensor connected to
 * Input.
 */
using Mice.Types;
using Mice.Utility.MachineLearning;
using Rennovia.Licensing;
using System;
using System.Collections.Generic;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers.Convolution
{
    class NodeMLConvolution2D : NodeMLLayer
    {
        /// <summary>
        /// Defaults used until changed: 64 filters, a 3x3 kernel, stride 3 in both directions and
        /// dilation 1.
        /// </summary>
        int numFilters = 64;

        int kernelH = 3;
        int kernelW = 3;

        int stridelH = 3;
        int strideW = 3;

        /// <summary>
        /// Neither pad nor activation below is initialised, so both start as their enum's zero
        /// value.
        /// </summary>
        MLHelper.Padding pad;

        int dilV = 1;
        int dilH = 1;
       
        MLHelper.Activation activation;

        bool useBias = true;


        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Filters")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Number of filters.")]
        public int NumFilters
        {
            get { return numFilters; }

            set
            {
                // Zero or negative values are ignored without error, so the previous value stays
                // and nothing is invalidated; the kernel, stride and dilation setters follow the
                // same rule.
                if (value > 0)
                {
                    numFilters = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Kernel Height")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Height of the kernel in pixels.")]
        public int KernelH
        {
            get { return kernelH; }

            set
            {
                if (value > 0)
                {
                    kernelH = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Kernel Width")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Width of the kernel in pixels.")]
        public int KernelW
        {
            get { return kernelW; }

            set
            {
                if (value > 0)
                {
                    kernelW = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Stride Height")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Height of the stride in pixels.")]
        public int StrideH
        {
            get { return stridelH; }

            set
            {
                if (value > 0)
                {
                    stridelH = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Stride Width")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Width of the stride in pixels.")]
        public int StrideW
        {
            get { return strideW; }

            set
            {
                if (value > 0)
                {
                    strideW = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Padding")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Padding method.")]
        public MLHelper.Padding Pad
        {
            get { return pad; }

            set
            {
                // Unlike the numeric setters, Pad, Activation and UseBias store any value and
                // always invalidate, even when it equals the current one.
                pad = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Vertical Dilation Rate")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Dilation rate in the vertical direction.")]
        public int DilV
        {
            get { return dilV; }

            set
            {
                if (value > 0)
                {
                    dilV = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Horizontal Dilation Rate")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Dilation rate in the horizontal direction.")]
        public int DilH
        {
            get { return dilH; }

            set
            {
                if (value > 0)
                {
                    dilH = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Activation")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Activation function to use.")]
        public MLHelper.Activation Activation
        {
            get { return activation; }

            set
            {
                activation = value;
                Invalidate();
            }
        }

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Use bias")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Whether to use a bias vector or not.")]
        public bool UseBias
        {
            get { return useBias; }

            set
            {
                useBias = value;
                Invalidate();
            }
        }


        /// <summary>
        /// Marks the node as an ML Layer, adds the ML license feature, and gives it one tensor
        /// Input and one tensor Output.
        /// </summary>
        public NodeMLConvolution2D() : base()
        {
            Name = "Convolution (2D)";
            NodeVersion = "0.2";

            AddLicenseFeature(LicenseManager.LicenseFeature.ML);
            NodeType = NodeTypes.MachineLearning;
            MLNodeType = NodeML.MachineLearningType.Layer;

            AddInput<Tensor>("Input");
            AddOutput<Tensor>("Output");

            NodeNamePrefix = "conv2d_";
        }

        /// <summary>
        /// Passes straight to the base; the property setters already call Invalidate themselves.
        /// </summary>
        public override void SettingChanged(NodeSetting setting)
        {
            base.SettingChanged(setting);
        }
        public override void Evaluate()
        {
            base.Evaluate();
            // No convolution runs here; outputs are only marked ready after the base evaluation.
            SetAllOutputsReady();
        }

        public override List<string> GenerateImport()
        {
            // Returns the keras.layers import without checking the backend, unlike
            // GenerateConstruction.
            return new List<string>() { "import keras.layers" };
        }
        public override List<string> GenerateConstruction()
        {
            List<string> retVal = new List<string>();

            if (backend == MLHelper.Backend.Keras)
            {
                // With the defaults this builds "<node> = keras.layers.Convolution2D(64, (3, 3),
                // strides=(3, 3), padding=<pad>, data_format=<format>, dilation_rate=(1, 1),
                // activation=<act>, use_bias=True)"; the padding, format and activation text come
                // from the helper methods.
                string construction = NodeVariableName + " = keras.layers.Convolution2D(";

                construction += NumFilters.ToString();
                // Kernel is written height first, then width, matching the order of the stride and
                // dilation tuples below.
                construction += ", (" + KernelH.ToString() + ", " + KernelW.ToString() + ")";

                construction += ", strides=(" + StrideH.ToString() + ", " + StrideW.ToString() + ")";
                construction += ", padding=" + GetPaddingString(Pad);
                construction += ", data_format=" + GetDataFormatString();

                // Vertical dilation comes first, then horizontal, so the tuple reads rows then
                // columns like the kernel and strides.
                construction += ", dilation_rate=(" + DilV.ToString() + ", " + DilH.ToString() + ")";
                construction += ", activation=" + GetActivationString(Activation);

                if (UseBias)
                {
                    construction += ", use_bias=True";
                }
                else
                {
                    construction += ", use_bias=False";
                }

                construction += ")";

                retVal.Add(construction);
            }
            else
            {
                // Only the Keras backend is supported; any other throws when construction is
                // generated.
                throw new System.Exception("Backend " + backend.ToString() + " not supported by this node.");
            }

            return retVal;
        }
        public override List<string> GenerateConnection()
        {
            List<string> retVal = new List<string>();

            Dictionary<string, List<string>> inputHelper = GetConnectedNames();

            string outputVarName = GetOutputVarName("Output");


            // Connects only the first name attached to Input and does not check the backend, e.g.
            // "<output> = <node>(<input>)".
            string construction = outputVarName + " = " + NodeVariableName + "(" + inputHelper["Input"][0] + ")";

            retVal.Add(construction);

            return retVal;
        }
    }
}
