/*
 * Outputs the base-10 logarithm of the input; Math.Log10 gives NaN for negative input and negative
 * infinity for 0.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleLogTen : Node
    {
        public NodeDoubleLogTen()
        {
            Name = "Log 10";
            NodeVersion = "0.1";
            ToolTip = "Get the base 10 log for a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");

            Description = "log10";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Log10(Inputs["In"].GetValue<double>()));
            SetAllOutputsReady();
        }
    }
}
