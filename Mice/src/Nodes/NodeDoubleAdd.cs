/*
 * Sums every value connected to the multi-input "In", starting from 0; for example, 2, 3 and 4
 * give 9.
 */
namespace Mice.Nodes
{
    class NodeDoubleAdd : Node
    {
        public NodeDoubleAdd()
        {
            Name = "Add";
            NodeVersion = "0.1";
            ToolTip = "Adds two or more numbers.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInputMulti<double>("In");
            Description = "+";
        }
        public override void Evaluate()
        {
            double sum = 0;
            foreach (var v in Inputs["In"].GetValues<double>())
            {
                sum += v;
            }
            Outputs["Value"].SetValue(sum);
            SetAllOutputsReady();
        }
    }
}
