/*
 * Outputs the sine of the input in radians, rounded to 15 decimals, so tiny residues such as
 * sin(π) ≈ 1.2e-16 become 0.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleSin : Node
    {
        public NodeDoubleSin()
        {
            Name = "Sin";
            NodeVersion = "0.1";
            ToolTip = "Get the sine for a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");

            Description = "Sin";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Round(Math.Sin(Inputs["In"].GetValue<double>()),15));
            SetAllOutputsReady();
        }
    }
}
