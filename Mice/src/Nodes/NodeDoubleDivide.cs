/*
 * Divides "In" by each "Div" value in order; for example, 100 with divisors 5 and 2 gives 10.
 */
using System;

namespace Mice.Nodes
{
    class NodeDoubleDivide : Node
    {
        public NodeDoubleDivide()
        {
            Name = "Divide";
            NodeVersion = "0.1";
            ToolTip = "Divide one number with one or more numbers.";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<double>("In");
            AddInputMulti<double>("Div");
            Description = "÷";
        }
        public override void Evaluate()
        {
            var div = Inputs["Div"].GetValues<double>();

            double result = Inputs["In"].GetValue<double>();
            for (int i = 0; i < div.Count; i++)
            {
                // A zero divisor throws before any output is set, instead of producing infinity or
                // NaN.
                if(div[i] == 0)
                {
                    throw new Exception("Division by zero.");
                }
                result /= div[i];
            }
            Outputs["Value"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
