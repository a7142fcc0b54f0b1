/*
 * Trainer node that collects one or more loss links and optional metric links. When asked for a
 * model, it writes a Keras Model construction line from the input and output variable names the
 * caller passes in.
 */
using Mice.Types;
using Mice.Utility.MachineLearning;
using System.Collections.Generic;

namespace Mice.Nodes.MachineLearning.DeepLearning.Trainers
{
    class NodeMLTrainer : NodeML
    {
        public NodeMLTrainer() : base()
        {
            Name = "Deep learning trainer";
            NodeVersion = "0.2";
            ToolTip = "Manages training of the model.";
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);

            NodeType = NodeTypes.MachineLearning;
            MLNodeType = MachineLearningType.Trainer;

            OutputNamePrefix = "model";
            AddInputMulti<TrainingLink>("Losses");
            AddInputOptionalMulti<TrainingLink>("Metrics");
        }

        public override void Evaluate() { SetAllOutputsReady(); }

        public List<string> GenerateModel(string[] input_strings, string[] output_strings)
        {
            Dictionary<string, List<string>> names = GetConnectedNames();
            // Both keys exist because GetConnectedNames adds an entry for every input, so an
            // unconnected Metrics input yields an empty list, not a missing key.
            List<string> loss_names = names["Losses"];
            List<string> metric_names = names["Metrics"];

            List<string> ret = new List<string>();

            string outputName = NodeVariableName + "_" + OutputNamePrefix;

            string inputs = string.Join(", ", input_strings);
            string outputs = string.Join(", ", output_strings);
            // Example: input_strings {a, b} and output_strings {c} give v_model = Model(inputs=[a,
            // b], outputs=[c]); empty arrays give inputs=[] or outputs=[].
            ret.Add(outputName + " = Model(inputs=[" + inputs + "], outputs=[" + outputs + "])");

            return ret;
        }
    }
}
