/*
 * Squared error loss node. It inherits the loss ports from NodeMLLoss and, for Keras, names the
 * loss by a string identifier instead of a function reference.
 */
using System;
using System.Collections.Generic;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Losses
{
    class NodeMLLossSquaredError : NodeMLLoss
    {
        public NodeMLLossSquaredError() : base()
        {
            Name = "Squared Error Loss";
            NodeVersion = "0.2";
        }

        public override void Evaluate()
        {
            base.Evaluate();

            SetAllOutputsReady();
        }

        public override List<string> GenerateImport()
        {
            return new List<string>
            {
                "import keras.losses"
            };
        }
        public override List<string> GenerateConstruction()
        {
            List<string> ret = new List<string>();
            if (backend.Equals(MLHelper.Backend.Keras))
            {
                // The escaped quotes make the emitted text the Python string literal "MSE", double
                // quotes included. No variable is assigned.
                string cmd = "\"MSE\"";
                ret.Add(cmd);
            }
            else
            {
                throw new Exception("Backend " + backend + " not supported by this node.");
            }

            return ret;
        }
    }
}
