/*
 * Outputs the tangent of the input in radians, rounded to 15 decimals, so tan(π) ≈ −1.2e-16
 * becomes 0.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleTan : Node
    {
        public NodeDoubleTan()
        {
            Name = "Tan";
            NodeVersion = "0.1";
            ToolTip = "Get the tangent for a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");

            Description = "Tan";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Round(Math.Tan(Inputs["In"].GetValue<double>()),15));
            SetAllOutputsReady();
        }
    }
}
