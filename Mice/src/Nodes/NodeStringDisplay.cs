/*
 * Passes a string input straight through to a string output. A non-empty input is copied into a
 * new string instance. An empty input produces an empty string, built by trimming a one-space
 * string.
 */
using System;
using Mice;

namespace Mice.Nodes
{
    class NodeStringDisplay:Node
    {
        public NodeStringDisplay()
        {
            Name = "Equals";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
            this.AddInput<string>("In");
            Description = "=";
        }

        public override void Evaluate()
        {
            if (Inputs["In"].GetValue<string>().Length > 0)
            {
                Outputs["Value"].SetValue(new String(Inputs["In"].GetValue<String>().ToCharArray()));
            }
            else
            {
                Outputs["Value"].SetValue(new String(new char[] { ' ' }).Trim());
            }
            SetAllOutputsReady();
        }
    }
}
