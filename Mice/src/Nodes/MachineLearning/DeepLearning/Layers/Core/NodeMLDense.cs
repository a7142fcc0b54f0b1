/*
 * Fully connected layer node for the Keras backend that keeps the unit count, activation and bias
 * flag. It emits an import of keras.layers, a keras.layers.Dense construction line, and a line
 * applying that layer to the tensor connected to Input. Unlike the convolution and ReLU nodes, all
 * three generators throw for any backend other than Keras.
 */
using System;
using System.Collections.Generic;
using Rennovia.Licensing;
using Mice.Types;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers.Core
{
    class NodeMLDense : NodeMLLayer
    {
        /// <summary>
        /// Defaults to 64 units; activation starts as its enum's zero value and bias is on.
        /// </summary>
        int numUnits = 64;
        MLHelper.Activation activation;

        bool useBias = true;

        [System.ComponentModel.Category("Settings")]
        [System.ComponentModel.DisplayName("Units")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Number of output units.")]
        public int NumUnits
        {
            get { return numUnits; }

            set
            {
                // Non-positive unit counts are ignored without error, keeping the previous value
                // and skipping Invalidate.
                if (value > 0)
                {
                    numUnits = value;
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
                // Activation and UseBias accept any value and invalidate on every set, even an
                // unchanged one.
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
        /// Registers the node as an ML Layer with the ML license feature, one tensor Input, one
        /// tensor Output and the "dense_" name prefix.
        /// </summary>
        public NodeMLDense() : base()
        {
            Name = "Dense";
            NodeVersion = "0.1";

            AddLicenseFeature(LicenseManager.LicenseFeature.ML);
            NodeType = NodeTypes.MachineLearning;
            MLNodeType = NodeML.MachineLearningType.Layer;

            AddInput<Tensor>("Input");
            AddOutput<Tensor>("Output");

            NodeNamePrefix = "dense_";
        }

        public override void SettingChanged(NodeSetting setting)
        {
            // Only forwards to the base; the setters handle invalidation themselves.
            base.SettingChanged(setting);
        }
        public override void Evaluate()
        {
            base.Evaluate();
            // No layer math runs here; outputs are just marked ready after the base evaluation.
            SetAllOutputsReady();
        }

        public override List<string> GenerateImport()
        {
            List<string> retVal = new List<string>();

            if (backend == MLHelper.Backend.Keras)
            {
                retVal.Add("import keras.layers");
            }
            else
            {
                throw new System.Exception("Backend " + backend.ToString() + " not supported by this node.");
            }

            return retVal;
        }
        public override List<string> GenerateConstruction()
        {
            List<string> retVal = new List<string>();

            if (backend == MLHelper.Backend.Keras)
            {
                // With the defaults this gives "<node> = keras.layers.Dense(64, activation=<act>,
                // use_bias=True)", with the activation text coming from GetActivationString.
                string construction = NodeVariableName + " = keras.layers.Dense(";

                construction += NumUnits.ToString();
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
                throw new System.Exception("Backend " + backend.ToString() + " not supported by this node.");
            }

            return retVal;
        }
        public override List<string> GenerateConnection()
        {
            // The backend is checked before reading connections, so a non-Keras backend throws
            // without touching the inputs.
            if (backend != MLHelper.Backend.Keras)
            {
                throw new System.Exception("Backend " + backend.ToString() + " not supported by this node.");
            }

            Dictionary<string, List<string>> inputHelper = GetConnectedNames();

            string outputVarName = GetOutputVarName("Output");

            List<string> retVal = new List<string>();

            // Uses only the first name connected to Input, e.g. "<output> = <node>(<input>)".
            retVal.Add(outputVarName + " = " + NodeVariableName + "(" + inputHelper["Input"][0] + ")");

            return retVal;
        }
    }
}
