/*
 * Joins the two string inputs with Sep between them. Example: "a" and "b" with Sep "-" give "a-b";
 * the default empty Sep gives "ab".
 */
namespace Mice.Nodes
{
    class NodeStringConcatenate : Node
    {
        [System.ComponentModel.DisplayName("Separator")]
        [System.ComponentModel.Category("Concatenate")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If not empty this text will be inserted between the strings.")]
        public string Sep
        {
            get { return sep; }
            set { sep = value; Invalidate(); }
        }
        private string sep;

        public NodeStringConcatenate()
        {
            Name = "Concatenate";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            Description = "+";

            this.AddOutput<string>("Value");
            this.AddInput<string>("S1");
            this.AddInput<string>("S2");
            sep = "";
        }

        public override void Evaluate()
        {
            // C# string concatenation treats a null operand as empty, so a null input or a null
            // Sep adds nothing.
            Outputs["Value"].SetValue(Inputs["S1"].GetValue<string>() + sep + Inputs["S2"].GetValue<string>());
            this.SetAllOutputsReady();
        }
    }
}
