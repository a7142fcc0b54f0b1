/*
 * Provides Boolean logic nodes that each read Boolean values from "In", compute one result, write
 * it to the "Value" output and then mark all outputs ready. AND, OR and XOR use a multi input and
 * fold over every connected value, while NOT and the display node read a single value.
 */
using Mice.Types;
using System;
using DevExpress.XtraEditors.Repository;
using Mice.Utility.UI;
using System.Windows.Forms;
using Mice.Utility;


namespace Mice.Nodes
{
    /// <summary>
    /// With no connected inputs the result is true.
    /// </summary>
    class NodeBoolAnd : Node
    {
        public NodeBoolAnd() {
            Name = "AND";

            NodeVersion = "0.1";

            ToolTip = "Output is TRUE if all inputs are TRUE.";

            NodeType = NodeTypes.Value;

            AddOutput<Boolean>("Value");
            // A multi input lets any number of connections feed "In"; Evaluate reads them together
            // through GetValues.
            AddInputMulti<Boolean>("In");
            Description = "∧";
        }
        public override void Evaluate() {
            // Starts true and stops at the first false value. Example: inputs true, false, true
            // end the loop on the second value with false.
            Boolean pass = true;
            foreach (Boolean value in Inputs["In"].GetValues<Boolean>()) {
                if (!value) {
                    pass = false;
                    break;
                }
            }
            Outputs["Value"].SetValue(pass);
            SetAllOutputsReady();
        }
    }
    class NodeBoolDisplay : Node
    {
        /// <summary>
        /// Registers one single input and one output, so Evaluate only forwards a value.
        /// </summary>
        public NodeBoolDisplay() {
            Name = "Equals";

            NodeVersion = "0.1";

            ToolTip = "Display the bit (true/false) value.";

            NodeType = NodeTypes.Value;
			
            AddOutput<Boolean>("Value");
            AddInput<Boolean>("In");
            Description = "=";
        }
        public override void Evaluate() {
            // Copies the input unchanged to the output.
            Outputs["Value"].SetValue(Inputs["In"].GetValue<Boolean>());
            SetAllOutputsReady();
        }
    }
    class NodeBoolNot : Node
    {
        public NodeBoolNot() {
            Name = "NOT";

            NodeVersion = "0.1";

            ToolTip = "Output is TRUE if input is FALSE.";

            NodeType = NodeTypes.Value;
			
            AddOutput<Boolean>("Value");
            AddInput<Boolean>("In");
            Description = "¬";
        }
        public override void Evaluate() {
            // Negates the single input. Example: an input of false outputs true.
            Outputs["Value"].SetValue(!Inputs["In"].GetValue<Boolean>());
            SetAllOutputsReady();
        }
    }
    /// <summary>
    /// With no connected inputs the result is false.
    /// </summary>
    class NodeBoolOr : Node
    {
        public NodeBoolOr() {
            Name = "OR";

            NodeVersion = "0.1";

            ToolTip = "Output is TRUE if any input is TRUE.";

            NodeType = NodeTypes.Value;
			
            AddOutput<Boolean>("Value");
            AddInputMulti<Boolean>("In");
            Description = "∨";
        }
        public override void Evaluate() {
            // Starts false and stops at the first true value. Example: inputs false, true, false
            // end the loop on the second value with true.
            Boolean pass = false;
            foreach (Boolean value in Inputs["In"].GetValues<Boolean>()) {
                if (value) {
                    pass = true;
                    break;
                }
            }
            Outputs["Value"].SetValue(pass);
            SetAllOutputsReady();
        }
    }
    class NodeBoolXor : Node
    {
        public NodeBoolXor() {
            Name = "XOR";

            NodeVersion = "0.1";

            ToolTip = "Output is TRUE if an odd number of inputs are TRUE.";

            NodeType = NodeTypes.Value;
			
            AddOutput<Boolean>("Value");
            AddInputMulti<Boolean>("In");
            Description = "⊻";
        }
        public override void Evaluate() {
            // Counts every true input without an early exit, because parity needs all values.
            // Example: three true inputs give 3 % 2 == 1, which outputs true.
            int pass = 0;
            foreach (Boolean value in Inputs["In"].GetValues<Boolean>()) {
                if (value) {
                    ++pass;
                }
            }
            // Counts true inputs, so multiple inputs give parity rather than pairwise exclusive
            // or. No inputs give false.
            Outputs["Value"].SetValue(pass % 2 == 1);
            SetAllOutputsReady();
        }
    }
}
