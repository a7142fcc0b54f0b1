/*
 * Categorical cross-entropy loss node. It takes its ports from NodeMLLoss and emits the
 * keras.losses import plus a line that binds the Keras loss function to the node's variable.
 */
using System;
using System.Collections.Generic;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Losses
{
    class NodeMLCategoricalCrossEntropy : NodeMLLoss
    {
        public NodeMLCategoricalCrossEntropy() : base()
        {
            Name = "Categorical Cross-Entropy Loss";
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
                // Binds the function itself, not a call result, e.g. v =
                // keras.losses.categorical_crossentropy, so the loss can be referred to by
                // NodeVariableName.
                string cmd = NodeVariableName + " = keras.losses.categorical_crossentropy";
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
