/*
 * Outputs a fixed-length piece of the input text that starts at the 1-based Start position.
 * Example: Start 2 and Length 3 on "abcdef" give "bcd".
 */
using System;
using System.Linq;

namespace Mice.Nodes
{
    class NodeExtractSubstring : Node
    {
        [System.ComponentModel.DisplayName("Start Index")]
        [System.ComponentModel.Category("Substring")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Sets the start index of the substring.")]
        public int Start
        {
            get { return start; }
            set
            {
                if (value > 0)
                {
                    start = value;
                    Invalidate();
                }
            }
        }
        private int start = 1;

        [System.ComponentModel.DisplayName("Length")]
        [System.ComponentModel.Category("Substring")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Sets the length of the substring.")]
        public int Length
        {
            get { return length; }
            set
            {
                if (value > 0)
                {
                    length = value;
                    Invalidate();
                }
            }
        }
        private int length = 2;

        public NodeExtractSubstring()
        {
            Name = "Substring";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            Description = "a[b]c";
            ToolTip = "Extracts a substring from a string.";

            this.AddInput<string>("In");
            this.AddOutput<string>("Value");
        }

        public override void Evaluate()
        {
            // String.Substring throws when Start - 1 + Length runs past the end. Example: "abc"
            // with Start 2 and Length 3 needs 4 characters, but only 3 exist.
            Outputs["Value"].SetValue(Inputs["In"].GetValue<string>().Substring(start - 1, length));
            this.SetAllOutputsReady();
        }
    }
}
