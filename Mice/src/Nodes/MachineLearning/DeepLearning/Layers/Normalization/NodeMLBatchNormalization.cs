/*
 * Describes a batch normalization layer and turns its settings into Keras Python source. The
 * numeric setters silently keep the previous value when a new one is out of range, and they call
 * Invalidate only when they accept a value. GenerateImport, GenerateConstruction and
 * GenerateConnection each return script lines. Together they import keras.layers, build the layer
 * object into NodeVariableName, and apply it to the tensor connected to Input, storing the result
 * in the Output variable. Only the Keras backend is handled; any other makes GenerateConstruction
 * throw.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;

using Mice.Types;
using Mice.Utility.Nodes;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers.Normalization
{
    class NodeMLBatchNormalization : NodeMLLayer
    {
        /// <summary>
        /// Ranges kept by the properties below: axis must be -1 or above, where -1 is the last axis
        /// in Keras; momentum must be in 0 to 1 inclusive; epsilon must be above zero. A rejected
        /// value raises no error.
        /// </summary>
        private int axis = -1;
        private double momentum = 0.99;
        private double epsilon = 0.001;
        private bool center = true;
        private bool scale = true;

        /// <summary>
        /// Axis along which to normalize.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Axis")]
        [Browsable(true)]
        [Description("Axis along which to normalize the weights.")]
        public int Axis { get { return axis; } set { if (value >= -1) { axis = value; Invalidate(); } } }

        /// <summary>
        /// Momentum for the moving average.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Momentum")]
        [Browsable(true)]
        [Description("Momentum of moving averages (mean and variance).")]
        public double Momentum { get { return momentum; } set { if (value >= 0 && value <= 1) { momentum = value; Invalidate(); } } }

        /// <summary>
        /// Epsilon; small float added to variance to avoid dividing by zero.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Epsilon")]
        [Browsable(true)]
        [Description("Small value added to the variance to avoid division by zero.")]
        public double Epsilon { get { return epsilon; } set { if (value > 0) { epsilon = value; Invalidate(); } } }

        /// <summary>
        /// Whether to add an offset to the normalized tensor.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Center")]
        [Browsable(true)]
        [Description("Whether or not to add an offset to the normalized tensor.")]
        public bool Center { get { return center; } set { center = value; Invalidate(); } }

        /// <summary>
        /// Whether to multiply the normalized tensor by a scale factor.
        /// </summary>
        [Category("Settings")]
        [DisplayName("Scale")]
        [Browsable(true)]
        [Description("Whether or not to multiply the normalized tensor by a scale factor.")]
        public bool Scale { get { return scale; } set { scale = value; Invalidate(); } }

        public NodeMLBatchNormalization()
        {
            Name = "Batch Normalization";
            NodeVersion = "0.1";
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);

            NodeType = NodeTypes.MachineLearning;
            MLNodeType = MachineLearningType.Layer;

            AddInput<Tensor>("Input");
            AddOutput<Tensor>("Output");
            // NodeML's constructor has already run AssignID with its own prefix by this point, so
            // this value reaches NodeVariableName only if AssignID is called again; GetNamePrefix
            // reports it at once.
            NodeNamePrefix = "batchnorm_";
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
                string conv2DGen = NodeVariableName + " = keras.layers.BatchNormalization(";
                conv2DGen += "axis=" + Axis;
                // InvariantCulture keeps a period as the decimal separator whatever the machine
                // locale, so 0.99 is never written as 0,99, which Python would not parse as one
                // number.
                conv2DGen += ", momentum=" + Momentum.ToString(CultureInfo.InvariantCulture);
                conv2DGen += ", epsilon=" + Epsilon.ToString(CultureInfo.InvariantCulture);
                // bool.ToString yields True or False, which are also Python's literals. With the
                // defaults the call ends axis=-1, momentum=0.99, epsilon=0.001, center=True,
                // scale=True).
                conv2DGen += ", center=" + Center;
                conv2DGen += ", scale=" + Scale;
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
            var inputNames = GetConnectedNames();
            string outputName = GetOutputVarName("Output");

            // Output
            List<string> ret = new List<string>();
            // Uses only the first source on Input; if nothing is connected the list is empty and
            // indexing [0] throws. Example: for variable v fed by output 0 of node c, with the
            // default out_ prefix and Output at index 0, this emits v_out_0 = v(c_out_0).
            ret.Add(outputName + " = " + NodeVariableName + "(" + inputNames["Input"][0] + ")");

            return ret;
        }
    }
}
