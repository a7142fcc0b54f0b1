/*
 * Describes a 2D max pooling layer and emits the Keras Python that creates and applies it. Window
 * size, stride and padding are settings whose setters validate and invalidate the node.
 * GenerateImport supplies the keras.layers import. GenerateConstruction writes the MaxPooling2D
 * constructor into NodeVariableName, and GenerateConnection calls that object on the tensor wired
 * to Input. Backends other than Keras make construction throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;

using Mice.Types;
using Mice.Utility.Nodes;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers.Pooling
{
    class NodeMLMaxPooling2D : NodeMLLayer
    {
        /// <summary>
        /// Pool and stride default to 2 by 2; their setters ignore values below 1, so the emitted
        /// tuples never contain zero or negatives.
        /// </summary>
        private int poolH = 2;
        private int poolW = 2;
        private int stridelH = 2;
        private int strideW = 2;

        /// <summary>
        /// Default padding is Valid; GetPaddingString renders it as the quoted Python string
        /// 'valid' or 'same'.
        /// </summary>
        private MLHelper.Padding pad = MLHelper.Padding.Valid;

        /// <summary>
        /// Height of the pooling window.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Pool Height")]
        [Browsable(true)]
        [Description("Height of pooling window.")]
        public int PoolH { get { return poolH; } set { if(value >= 1) { poolH = value; Invalidate(); } } }

        /// <summary>
        /// Width of the pooling window.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Pool Width")]
        [Browsable(true)]
        [Description("Width of pooling window.")]
        public int PoolW { get { return poolW; } set { if (value >= 1) { poolW = value; Invalidate(); } } }

        /// <summary>
        /// Height of the stride window in pixels.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Stride Height")]
        [Browsable(true)]
        [Description("Height of the stride in pixels.")]
        public int StrideH { get { return stridelH; } set { if (value >= 1) { stridelH = value; Invalidate(); } } }

        /// <summary>
        /// Width of the stride window in pixels.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Stride Width")]
        [Browsable(true)]
        [Description("Width of the stride in pixels.")]
        public int StrideW { get { return strideW; } set { if (value >= 1) { strideW = value; Invalidate(); } } }

        /// <summary>
        ///Padding method.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Padding")]
        [Browsable(true)]
        [Description("Padding method.")]
        public MLHelper.Padding Pad { get { return pad; } set { pad = value; Invalidate(); } }



        public NodeMLMaxPooling2D()
        {
            Name = "Max pooling (2D)";
            NodeVersion = "0.1";
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);

            NodeType = NodeTypes.MachineLearning;
            MLNodeType = MachineLearningType.Layer;

            AddInput<Tensor>("Input");
            AddOutput<Tensor>("Output");
            // Set after NodeML's constructor has already called AssignID, so it affects
            // NodeVariableName only through a later AssignID call.
            NodeNamePrefix = "maxpool2d_";
        }

        public override void SettingChanged(NodeSetting setting)
        {
            base.SettingChanged(setting);
        }

        /// <summary>
        /// The evaluation method.
        /// </summary>
        public override void Evaluate()
        {
            base.Evaluate();

            // Evaluate all Outputs
            SetAllOutputsReady();
        }

        public override List<string> GenerateImport()
        {
            // Output
            List<string> ret = new List<string>();

            string conv2DImport = "import keras.layers";
            ret.Add(conv2DImport);

            return ret;
        }
        public override List<string> GenerateConstruction()
        {
            // Output
            List<string> ret = new List<string>();

            if (backend.Equals(MLHelper.Backend.Keras))
            {
                string conv2DGen = NodeVariableName + " = keras.layers.MaxPooling2D(";
                // Height comes before width in both tuples. With the defaults the full line reads
                // v = keras.layers.MaxPooling2D(pool_size=(2, 2), strides=(2, 2), padding='valid',
                // data_format='channels_last').
                conv2DGen += "pool_size=(" + PoolH + ", " + PoolW + ")";
                conv2DGen += ", strides=(" + StrideH + ", " + StrideW + ")";
                conv2DGen += ", padding=" + GetPaddingString(Pad);
                // GetDataFormatString returns 'channels_last' for Keras and throws for any other
                // backend.
                conv2DGen += ", data_format=" + GetDataFormatString();
                conv2DGen += ")";
                ret.Add(conv2DGen);
            }
            else
            {
                throw new Exception("Backend " + backend + " not supported by this node.");
            }

            return ret;
        }
        public override List<string> GenerateConnection()
        {
            // Find sources
            Dictionary<string, List<string>> inputNames = GetConnectedNames();
            string outputName = GetOutputVarName("Output");

            // Output
            List<string> ret = new List<string>();
            // Only the first source connected to Input is used; an unconnected Input leaves the
            // list empty, so [0] throws.
            ret.Add(outputName + " = " + NodeVariableName + "(" + inputNames["Input"][0] + ")");

            return ret;
        }
    }
}
