/*
 * Outputs the square root of the input with Math.Sqrt; 9 gives 3, and any negative input gives
 * NaN.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleSqrt : Node
    {
        public NodeDoubleSqrt()
        {
            Name = "Sqrt";
            NodeVersion = "0.1";
            ToolTip = "Get the square root of a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");
            Description = "√";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Sqrt(Inputs["In"].GetValue<double>()));
            SetAllOutputsReady();
        }
    }
}
