/*
 * Passes the input double unchanged to the output, so the value can be shown on the node or wired
 * onward.
 */
namespace Mice.Nodes
{
    class NodeDoubleDisplay : Node
    {
        public NodeDoubleDisplay()
        {
            Name = "Equals";
            NodeVersion = "0.1";
            ToolTip = "Display number value.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");
            Description = "=";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Inputs["In"].GetValue<double>());
            SetAllOutputsReady();
        }
    }
}
