/*
 * Source node with no inputs that always emits Math.PI, about 3.14159, as a double.
 */
using System;

namespace Mice.Nodes
{
    class NodeGenerateDoublePi : Node
    {
        public NodeGenerateDoublePi()
        {
            Name = "Pi";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            Description = "π";
        }
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(Math.PI);
            SetAllOutputsReady();
        }
    }
}
