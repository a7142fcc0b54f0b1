/*
 * Outputs the natural logarithm of the input; Math.Log gives NaN for negative input and negative
 * infinity for 0.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleLog : Node
    {
        public NodeDoubleLog()
        {
            Name = "Log";
            NodeVersion = "0.1";
            ToolTip = "Get the base e log for a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");

            Description = "ln";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Log(Inputs["In"].GetValue<double>()));
            SetAllOutputsReady();
        }
    }
}
