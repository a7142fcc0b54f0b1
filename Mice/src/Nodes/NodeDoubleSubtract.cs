/*
 * Subtracts each "Sub" value from "In" in order; for example, 10 with 3 and 2 gives 5.
 */
namespace Mice.Nodes
{
    class NodeDoubleSubtract : Node
    {
        public NodeDoubleSubtract()
        {
            Name = "Subtract";
            NodeVersion = "0.1";
            ToolTip = "Subtract one or more numbers from a number.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");
            AddInputMulti<double>("Sub");
            Description = "-";
        }
        public override void Evaluate()
        {
            // The values are read before the loop, and result starts from the single "In" value
            // rather than from 0.
            var values = Inputs["Sub"].GetValues<double>();

            double result = Inputs["In"].GetValue<double>();
            for (int i = 0; i < values.Count; i++)
            {
                result -= values[i];
            }
            Outputs["Value"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
