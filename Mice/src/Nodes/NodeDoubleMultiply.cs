/*
 * Multiplies all values on the multi-input "In" in order, starting from the first; for example, 2,
 * 3 and 4 give 24.
 */
using System;
using System.Collections.Generic;

namespace Mice.Nodes
{
    class NodeDoubleMultiply : Node
    {
        public NodeDoubleMultiply()
        {
            Name = "Multiply";
            NodeVersion = "0.1";
            ToolTip = "Multiply two or more numbers.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInputMulti<double>("In");
            Description = "∙";
        }
        public override void Evaluate()
        {
            List<double> values = Inputs["In"].GetValues<double>();
            // A single connected value throws instead of being passed through as the product.
            if (values.Count == 1) {
                throw new Exception("Only one value.");
            }
            double result = values[0];
            for (int i = 1; i < values.Count; i++)
            {
                result *= values[i];
            }
            Outputs["Value"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
