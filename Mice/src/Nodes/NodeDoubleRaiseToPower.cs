/*
 * Raises "In" to the power "Pow" with Math.Pow; 2 and 10 give 1024, while a negative base with a
 * fractional power gives NaN.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleRaiseToPower : Node
    {
        public NodeDoubleRaiseToPower()
        {
            Name = "Raise To Power";
            NodeVersion = "0.1";
            ToolTip = "Raise one number to the power of another number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");
            AddInput<double>("Pow");
            Description = "xⁿ";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.Pow(Inputs["In"].GetValue<double>(), Inputs["Pow"].GetValue<double>()));
            SetAllOutputsReady();
        }
    }
}
