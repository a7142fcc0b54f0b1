/*
 * Outputs a bool by comparing an input string with a configured condition value, using equals,
 * contains, not-equal or does-not-contain. Changing the condition, the value or the display flag
 * rebuilds the node's description text through ShowCondition. Evaluate lower-cases both strings
 * when the comparison is not case-sensitive, then writes the test result to the Value output.
 */
using System;
using System.ComponentModel;
using System.Linq;

using Mice.LinearAlgebra;

namespace Mice.Nodes
{
    /// <summary>
    /// Creates bit (true/false) values from a string using a conditional.
    /// </summary>
    class NodeStringToBool : Node
    {
        public enum StringCondition
        {
            Equals, Contains, NotEqual, DoesNotContain
        }

        #region Properties

        /// <summary>
        /// The value used for conditional evaluation.
        /// </summary>
        private string cVal;
        [DisplayName("Condition Value"), Category("Bool"), Browsable(true),
            Description("Conditional value.")]
        public string CVal
        {
            get { return this.cVal; }
            // The value is trimmed before it is stored, so leading and trailing spaces never take
            // part in the test.
            set { this.cVal = value.Trim(); this.ShowCondition(); this.Invalidate(); }
        }

        /// <summary>
        /// The condition for which the bit should be TRUE.
        /// </summary>
        private StringCondition cond;
        [DisplayName("Condition"), Category("Bit"), Browsable(true),
            Description("The condition for returning TRUE/FALSE")]
        public StringCondition Cond
        {
            get { return this.cond; }
            set { this.cond = value; this.ShowCondition(); this.Invalidate(); }
        }

        /// <summary>
        /// Should the condition be case sensitive.
        /// </summary>
        private bool caseSensitive;
        [DisplayName("Case Sensitive"), Category("Bit"), Browsable(true),
            Description("Should the conditional be case sensitive.")]
        public bool CaseSensitive
        {
            get { return this.caseSensitive; }
            set { this.caseSensitive = value; this.Invalidate(); }
        }

        /// <summary>
        /// Should the condition be showed in the description of the node.
        /// </summary>
        private bool sc;
        [DisplayName("Show Condition"), Category("Bit"), Browsable(true),
            Description("Display condition in node.")]
        public bool SC
        {
            get { return this.sc; }
            set { this.sc = value; this.ShowCondition(); this.Invalidate(); }
        }

        /// <summary>
        /// Builds the description from a symbol plus the quoted value. For example, Contains with
        /// "abc" gives "⊇ 'abc'". When the display flag is false, the description is cleared.
        /// </summary>
        private void ShowCondition()
        {
            if (this.sc)
            {
                string s = "";
                switch (this.Cond)
                {
                    case StringCondition.Equals: s = "= '"; break;
                    case StringCondition.NotEqual: s = "≠ '"; break;
                    case StringCondition.Contains: s = "⊇ '"; break;
                    case StringCondition.DoesNotContain: s = "⊉ '"; break;
                }
                s += this.cVal + "'";
                this.Description = s;
                this.BitmapValueOperator = null;
            }
            else
                this.Description = "";
        }

        #endregion

        public NodeStringToBool()
        {
            this.Name = "Text To Bit";
            this.NodeVersion = "0.1";
            this.ToolTip = "Create bit (true/false) value from a text, using conditionals.";
            this.NodeType = Node.NodeTypes.Value;

            this.AddOutput<bool>("Value");
            this.AddInput<string>("String");

            // Setting Cond through the property calls ShowCondition; display is off, so the
            // description stays empty. The condition value is written directly and starts empty,
            // so Evaluate throws until a value is set.
            this.Cond = StringCondition.Equals;
            this.cVal = "";
        }

        public override void Evaluate()
        {
            string testString = this.Inputs["String"].GetValue<string>();
            // A value that is empty after trimming raises an exception before any comparison is
            // made.
            string conditionString = this.CVal.Trim();
            if (conditionString.Length == 0)
                throw new Exception("Condition value not set.");

            // ToLower without arguments uses the current culture, and it is applied to both
            // strings so they match in case.
            if(!this.caseSensitive)
                testString = testString.ToLower();
            if (!this.caseSensitive)
                conditionString = conditionString.ToLower();

            // Equals and Contains compare ordinally, so once case is handled, the strings must
            // match character for character.
            switch (this.Cond)
            {
                case StringCondition.Contains: this.Outputs["Value"].SetValue(testString.Contains(conditionString)); break;
                case StringCondition.Equals: this.Outputs["Value"].SetValue(testString.Equals(conditionString)); break;
                case StringCondition.NotEqual: this.Outputs["Value"].SetValue(!testString.Equals(conditionString)); break;
                case StringCondition.DoesNotContain: this.Outputs["Value"].SetValue(!testString.Contains(conditionString)); break;
            }
            this.SetAllOutputsReady();
        }
    }
}
