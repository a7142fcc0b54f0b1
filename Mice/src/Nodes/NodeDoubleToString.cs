/*
 * Converts the input double to text with the invariant culture, so 1.5 always becomes "1.5"
 * regardless of the machine's locale.
 */
using System;
using System.Globalization;

namespace Mice.Nodes
{
    class NodeDoubleToString : Node
    {
        public NodeDoubleToString()
        {
            Name = "Number To Text";
            ToolTip = "Convert a number to text.";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            Description = "text";
            AddOutput<string>("Value");
            AddInput<double>("Double");
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Inputs["Double"].GetValue<double>().ToString(CultureInfo.InvariantCulture));
            SetAllOutputsReady();
        }
    }
}
