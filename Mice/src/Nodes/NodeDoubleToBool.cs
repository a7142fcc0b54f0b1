/*
 * Turns the number on the "Double" input into a bit by comparing it with the threshold CVal, using
 * the operator chosen in Cond. Changing CVal, Cond or SC rebuilds the caption through
 * ShowCondition, which shows the operator and threshold only when SC is true.
 */
using System;
using System.Linq;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeDoubleToBool : Node
    {
        /// <summary>
        /// HigherOrEqual is the zero value of the cond field. The constructor replaces it with
        /// Equals.
        /// </summary>
        public enum BoolCondition { HigherOrEqual, Higher, LowerOrEqual, Lower, Equals };
        #region Properties
        [System.ComponentModel.DisplayName("Condition Value")]
        [System.ComponentModel.Category("Bit")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The conditional value.")]
        public float CVal
        {
            get { return cVal; }
            set { cVal = value; ShowCondition(); Invalidate(); }
        }
        private float cVal;

        [System.ComponentModel.DisplayName("Condition")]
        [System.ComponentModel.Category("Bit")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The condition for returning TRUE/FALSE")]
        public BoolCondition Cond
        {
            get { return cond; }
            set { cond = value; ShowCondition(); Invalidate(); }
        }
        private BoolCondition cond;

        [System.ComponentModel.DisplayName("Show Condition")]
        [System.ComponentModel.Category("Bit")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Display condition in node.")]
        public bool SC
        {
            get { return sc; }
            set
            {
                sc = value;
                ShowCondition();
                Invalidate();
            }
        }
        private bool sc;

        /// <summary>
        /// Maps the condition to its symbol and appends the threshold. Example: LowerOrEqual with
        /// 3.5 shows "&lt;= 3.5". The number uses the current culture's format.
        /// </summary>
        private void ShowCondition()
        {
            if (sc)
            {
                string s = "";
                switch (Cond)
                {
                    case BoolCondition.Equals:
                        s = "= ";
                        break;
                    case BoolCondition.HigherOrEqual:
                        s = ">= ";
                        break;
                    case BoolCondition.Higher:
                        s = "> ";
                        break;
                    case BoolCondition.Lower:
                        s = "< ";
                        break;
                    case BoolCondition.LowerOrEqual:
                        s = "<= ";
                        break;
                }
                s += cVal.ToString();

                Description = s;
                this.BitmapValueOperator = null;
            }
            else
                Description = "";
        }
        #endregion

        #region Constructors
        public NodeDoubleToBool()
        {
            Name = "Number To Bit";
            NodeVersion = "0.1";
            ToolTip = "Create bit (true/false) value from a number, using conditionals.";
            NodeType = NodeTypes.Value;
            
            this.AddOutput<bool>("Value");
            this.AddInput <double>("Double");
            Cond = BoolCondition.Equals;
        }
        #endregion

        #region Code Execution
        public override void Evaluate()
        {
            double n = Inputs["Double"].GetValue<double>();
            NodeIO o = Outputs["Value"];            

            // Only the term whose condition equals cond can be true, so the result is that single
            // comparison. Example: with Higher and cVal 5, an input of 5 gives false and 5.5 gives
            // true.
            o.SetValue((cond == BoolCondition.HigherOrEqual && n >= cVal) || (cond == BoolCondition.Higher && n > cVal) || (cond == BoolCondition.Lower && n < cVal) || (cond == BoolCondition.Equals && n == cVal) || (cond == BoolCondition.LowerOrEqual && n <= cVal));
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Uses the "G" format with nd significant digits in the invariant culture. Example:
        /// 2.71828 with nd 2 gives "2.7".
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), System.Globalization.CultureInfo.InvariantCulture);
        }
        #endregion

    }
}
