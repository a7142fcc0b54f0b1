/*
 * Binary cross-entropy loss node. It inherits the Outputs, Targets and Training ports from
 * NodeMLLoss and emits the Keras import and the loss function name.
 */
using System;
using System.Collections.Generic;
using Mice.Utility.MachineLearning;

namespace Mice.Nodes.MachineLearning.DeepLearning.Losses
{
    class NodeMLBinaryCrossEntropy : NodeMLLoss
    {
        public NodeMLBinaryCrossEntropy() : base()
        {
            Name = "Binary Cross-Entropy Loss";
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
                // Emits the bare function reference without assigning it to NodeVariableName, so
                // the generated line is a Python expression naming the loss rather than a variable
                // binding.
                string cmd = "keras.losses.binary_crossentropy";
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
