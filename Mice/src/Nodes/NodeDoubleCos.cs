/*
 * Outputs the cosine of the input in radians, rounded to 15 decimals, so a residue such as
 * cos(π/2) ≈ 6.1e-17 becomes 0.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleCos : Node
    {
        public NodeDoubleCos()
        {
            Name = "Cos";
            NodeVersion = "0.1";
            ToolTip = "Get the cosine for a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");

            Description = "Cos";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Round(Math.Cos(Inputs["In"].GetValue<double>()),15));
            SetAllOutputsReady();
        }
    }
}
