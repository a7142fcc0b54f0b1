/*
 * Keras backend that adds the keras.models import and generates one line building a functional
 * Keras model from the inputs and outputs the base class collected; the trainer section stays
 * empty.
 */
using System.Collections.Generic;
using System.Linq;

using Mice.Utility.Maths;

namespace Mice.Nodes.MachineLearning.Backends
{
    class KerasBackend : BaseBackend
    {
        public KerasBackend(DirectedGraph<NodeML, bool> graph) : base(graph)
        {}

        public override List<string> GenerateImport()
        {
            List<string> lines = base.GenerateImport();

            string line = "import keras.models";
            lines.Add(line);

            // Deduplicated again because a node may already have returned this import.
            return lines.Distinct().ToList();
        }

        public override List<string> GenerateModel()
        {
            List<string> lines = new List<string>();

            // E.g. one input node with output x and one output node with output y gives "model_0 =
            // keras.models.Model(inputs=[x], outputs=[y])".
            string line = ModelVariableName + " = keras.models.Model(";

            line += "inputs=[";

            // Data Inputs
            List<string> dataOutputVars;
            string outputName;

            for (int i = 0 ; i < inputs.Count ; i++)
            {
                dataOutputVars = inputs[i].GetOutputNames();

                for (int j = 0 ; j < dataOutputVars.Count ; j++)
                {
                    // Input variables are looked up per output name, while the model outputs below
                    // come straight from GetOutputVarNames.
                    outputName = inputs[i].GetOutputVarName(dataOutputVars[j]);

                    // A separator goes before every name except the first of the list; with no
                    // names the list stays empty, as in "inputs=[]".
                    if (i != 0 || j != 0)
                    {
                        line += ", ";
                    }

                    line += outputName;
                }
            }

            line += "], ";
            line += "outputs=[";

            // Model Outputs
            List<string> modelOutputVars;

            for (int i = 0 ; i < outputs.Count ; i++)
            {
                modelOutputVars = outputs[i].GetOutputVarNames();

                for (int j = 0 ; j < modelOutputVars.Count ; j++)
                {
                    outputName = modelOutputVars[j];

                    if (i != 0 || j != 0)
                    {
                        line += ", ";
                    }

                    line += outputName;
                }
            }


            line += "])";

            lines.Add(line);

            return lines;
        }
        public override List<string> GenerateTrainer()
        {
            List<string> lines = new List<string>();

            return lines;
        }
    }
}
