/*
 * Evaluates a user-written expression with the Flee expression library and outputs the double
 * result. Inputs are generated from NumNum and NumBits, numbers first and then bits. They are
 * named with consecutive lowercase letters that skip "e", and each input's title becomes a
 * variable of the same name in the expression. Changing either count rebuilds all inputs through
 * UpdateInputs. Infinite and NaN results are replaced by InfNum and UnNum before output.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace Mice.Nodes
{
    class NodeDoubleExpression : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Show Expression")]
        [System.ComponentModel.Category("Display")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If TRUE, the expression will be displayed beneath the node name in the process window.")]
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


        [System.ComponentModel.DisplayName("Expression")]
        [System.ComponentModel.Category("Expression")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The expression which should be calculated.")]
        public string Expression
        {
            get { return expression; }
            set
            {
                expression = value.Trim();
                Description = expression;
                ShowCondition();
                Invalidate();
            }
        }
        private string expression;

        [System.ComponentModel.DisplayName("Numbers")]
        [System.ComponentModel.Category("Inputs")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The number of input values.")]
        public int NumNum
        {
            get { return numNum; }
            set
            {
                if (value > 0)
                {
                    if ((value + NumBits) >= 26)
                        value = 25 - NumBits;
                    numNum = value;
                    UpdateInputs();
                    Invalidate();
                }         
            }
        }
        private int numNum;

        [System.ComponentModel.DisplayName("Bits")]
        [System.ComponentModel.Category("Inputs")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The number of input bits.")]
        public int NumBits
        {
            get { return numBits; }
            set
            {
                if (value >= 0)
                {
                    if ((value + NumNum) >= 26)
                        value = 25 - NumNum;
                    numBits = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }
        private int numBits;

        [System.ComponentModel.DisplayName("Set Infinity To")]
        [System.ComponentModel.Category("Result")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("What value should Infity be set to.")]
        public float InfNum
        {
            get { return infNum; }
            set
            {
                infNum = value;
                Invalidate();
            }
        }
        private float infNum;

        [System.ComponentModel.DisplayName("Set Undefined Numbers To")]
        [System.ComponentModel.Category("Result")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("What value should undefined numbers be set to.")]
        public float UnNum
        {
            get { return unNum; }
            set
            {
                unNum = value;
                Invalidate();
            }
        }
        private float unNum;

        [System.ComponentModel.DisplayName("Node Name")]
        [System.ComponentModel.Category("Display")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The display name of the node in the process window.")]
        public string NodeName
        {
            get { return nodeName; }
            set
            {
                if (value.Trim().Length == 0)
                    value = "Expression";
                nodeName = value.Trim();
                Name = NodeName;
                Redraw();
            }
        }
        private string nodeName = "Expression";

        /// <summary>
        /// Shows the expression under the node name when SC is true and clears it otherwise. Redraw
        /// paints the change.
        /// </summary>
        private void ShowCondition()
        {
            if (sc)
                Description = Expression;
            else
                Description = "";
            Redraw();
        }

        /// <summary>
        /// Removes every input and recreates them in order. Letters continue from the number inputs
        /// into the bit inputs. Example: 3 numbers and 2 bits give numbers a, b and c and bits d
        /// and f, because after d the counter steps twice.
        /// </summary>
        private void UpdateInputs()
        {
            RemoveInputs();
            // Holds a character code so it can be incremented and cast back to a one-letter title.
            int c = 'a';
            for (int i = 0; i < numNum; i++)
            {
                this.AddInput<double>(((char)c).ToString());
                // e is reserved for the natural logarithmic base
                if (c == 'd')
                    c++;
                c++;
            }
            for (int i = 0; i < numBits; i++)
            {
                this.AddInput<bool>(((char)c).ToString());
                if (c == 'd')
                    c++;
                c++;
            }
        }

        #endregion

        #region Constructors
        public NodeDoubleExpression()
        {
            this.Name = "Expression";
            this.NodeVersion = "0.1";
            this.ToolTip =
"Create a custom expression.<br><br><b>Special Variables:</b><br><br><b>e:</b> The natural logarithmic base.<br><b>pi:</b> The ratio of the circumference of a circle to its diameter.<br><br><b>Some Functions:</b><br><br>abs(x), acos(x), asin(x), atan(x), atan2(x,\u2002y), ceiling(x), cos(x), cosh(x), floor(x), log(x), log(x,\u2002b), log10(x), max(x,\u2002y), min(x,\u2002y), rand(x), rande(x), randg(o, s), randn(m, sd), round(x), sign(x), sin(x), sinh(x), sqrt(x), tan(x), tanh(x), truncate(x)";
            this.FillColor = System.Drawing.Color.FromArgb(62, 55, 74);
            this.AddOutput<double>("Result");
            // Set through the property, so UpdateInputs creates the single number input "a".
            NumNum = 1;
            AllowParameterInputs = false;
            // Sets the field directly and bypasses the setter, so no caption is set here. The
            // default squares input a.
            this.expression = "a^2";
        }
        #endregion

        #region Code Execution
        public override void Evaluate()
        {
            // Make a list with the input values
            Dictionary<string, double> values = new Dictionary<string, double>();
            Dictionary<string, bool> bits = new Dictionary<string, bool>();
            // Inputs are sorted into numbers and bits by their declared value type. Inputs of any
            // other type are skipped.
            foreach(NodeIO i in this.Inputs.Values)
            {
                if (i.ValueType == typeof(double))
                    values.Add(i.Title, i.GetValue<double>());
                else if (i.ValueType == typeof(bool))
                    bits.Add(i.Title, i.GetValue<bool>());
            }
            // Execute expression

            var context = new Flee.PublicTypes.ExpressionContext();
            // Importing these types lets the expression call their static members, such as sqrt or
            // cos, without a type prefix.
            context.Imports.AddType(typeof(System.Math));
            context.Imports.AddType(typeof(Mathematics));
            foreach (var k in values)
                context.Variables[k.Key] = k.Value;
            foreach (var k in bits)
                context.Variables[k.Key] = k.Value ? 1 : 0;
            // Compiles the text into an expression that returns double. Text that does not compile
            // throws here, before any output is set.
            var e = context.CompileGeneric<double>(this.Expression);
            double n = e.Evaluate();
            // The infinity check runs before the NaN check, and each replacement is independent of
            // the other.
            if (Double.IsInfinity(n))
                n = this.InfNum;
            if (Double.IsNaN(n))
                n = this.UnNum;
            Outputs["Result"].SetValue(n);

            this.Redraw();
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Formats with the "G" format and nd significant digits in the invariant culture. Example:
        /// 3.14159 with nd 3 gives "3.14", always with a dot.
        /// </summary>
        private string FormatNumberString(double n, int nd)
        {
            return n.ToString("G" + nd.ToString(), CultureInfo.InvariantCulture);
        }

        #endregion

    }
}
