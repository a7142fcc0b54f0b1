/*
 * ReLU activation node with one tensor input and one tensor output. For the Keras backend it emits
 * an import of keras.activations, binds its variable to keras.activations.relu, and applies that
 * to whatever is connected to Input. Evaluate does no math and only marks outputs ready after the
 * base evaluation.
 */
using System;
using System.Collections.Generic;
using Rennovia.Licensing;
using Mice.Types;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Layers.Activations
{
    class NodeMLReLU : NodeMLLayer
    {
        public NodeMLReLU() : base()
        {
            Name = "ReLU";
            NodeVersion = "0.3";

            AddLicenseFeature(LicenseManager.LicenseFeature.ML);
            NodeType = NodeTypes.MachineLearning;
            MLNodeType = NodeML.MachineLearningType.Layer;

            AddInput<Tensor>("Input");
            AddOutput<Tensor>("Output");

            NodeNamePrefix = "relu_";
        }

        public override void Evaluate()
        {
            base.Evaluate();
            SetAllOutputsReady();
        }

        public override List<string> GenerateImport()
        {
            List<string> retVal = new List<string>();

            if (backend == MLHelper.Backend.Keras)
            {
                retVal.Add("import keras.activations");
            }
            else
            {
                // Any backend other than Keras throws, as in GenerateConstruction;
                // GenerateConnection does not check the backend.
                throw new System.Exception("Backend " + backend.ToString() + " not supported by this node.");
            }

            return retVal;
        }
        public override List<string> GenerateConstruction()
        {
            List<string> retVal = new List<string>();

            if (backend == MLHelper.Backend.Keras)
            {
                string construction = NodeVariableName + " = keras.activations.relu";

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
            Dictionary<string, List<string>> inputHelper = GetConnectedNames();

            string outputVarName = GetOutputVarName("Output");

            List<string> retVal = new List<string>();

            // Uses only the first name connected to Input, giving "<output> = <node
            // variable>(<input>)"; it needs at least one connection to Input to index.
            retVal.Add(outputVarName + " = " + NodeVariableName + "(" + inputHelper["Input"][0] + ")");

            return retVal;
        }
    }
}
