/*
 * Maps every point of every input curve through two expressions compiled with Flee. The point's
 * coordinates are bound to the variables x and y; the X expression gives the new X and the Y
 * expression the new Y. Infinite results are replaced by InfNum and NaN results by UnNum. Curve
 * titles and the collection's axis titles carry over to the new collection, which is published on
 * Result.
 */
using Flee.PublicTypes;
using Mice.Types;
using System;
using System.ComponentModel;
using System.Collections.Generic;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeCurveExpression : Node
    {
        [DisplayName("Expression for X")]
        [Category("Expression")]
        [Browsable(true)]
        [Description("The expression which should be calculated for values on the X axis.")]
        public string XExpression
        {
            get { return xExpression; }
            set
            {
                // Surrounding whitespace is trimmed before use. The node's Description shows
                // whichever expression, X or Y, was set last.
                xExpression = value.Trim();
                Description = xExpression;
                Invalidate();
            }
        }

        [DisplayName("Expression for Y")]
        [Category("Expression")]
        [Browsable(true)]
        [Description("The expression which should be calculated for values on the Y axis.")]
        public string YExpression
        {
            get { return yExpression; }
            set
            {
                yExpression = value.Trim();
                Description = yExpression;
                Invalidate();
            }
        }

        [DisplayName("Set Infinity To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should Infinity be set to.")]
        public float InfNum
        {
            get { return infNum; }
            set
            {
                infNum = value;
                Invalidate();
            }
        }

        [DisplayName("Set Undefined Numbers To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should undefined numbers be set to.")]
        public float UnNum
        {
            get { return unNum; }
            set
            {
                unNum = value;
                Invalidate();
            }
        }

        string xExpression;
        string yExpression;
        /// <summary>
        /// infNum and unNum have no initializer and start at 0, so by default infinite and
        /// undefined results become 0.
        /// </summary>
        float infNum;
        float unNum;

        public NodeCurveExpression() : base()
        {
            Name = "Expression";
            NodeVersion = "0.1";
            ToolTip = "Create a custom expression for a curve with X and Y data." +
                      "<br><br>" +
                      "<b>Special Variables:</b><br><br>" +
                      "<b>e:</b> The natural logarithmic base.<br>" +
                      "<b>pi:</b> The ratio of the circumference of a circle to its diameter.<br><br>" +
                      "<b>Some Functions:</b><br><br>" +
                      "abs(x), acos(x), asin(x), atan(x), atan2(x,\u2002y), ceiling(x), cos(x), cosh(x), floor(x), log(x), log(x,\u2002b), " +
                      "log10(x), max(x,\u2002y), min(x,\u2002y), rand(x), rande(x), randg(o, s), randn(m, sd), round(x), sign(x), sin(x), " +
                      "sinh(x), sqrt(x), tan(x), tanh(x), truncate(x)";

            this.AddInput<CurveCollection>("In");
            this.AddOutput<CurveCollection>("Result");

            // The defaults keep X unchanged and square Y, so the point (2, 3) becomes (2, 9).
            xExpression = "x";
            yExpression = "y^2";
        }

        public override void Evaluate()
        {
            CurveCollection curveCollection = Inputs["In"].GetValue<CurveCollection>();

            CurveCollection newCurveCollection = new CurveCollection(curveCollection.Title, curveCollection.XTitle, curveCollection.YTitle);                      

            // The output has the same number of curves and points as the input, one for one and in
            // the same order.
            for (int i = 0; i < curveCollection.Curves.Count; i++)
            {
                // Points are read from a clone, and the output curve is a fresh one that carries
                // over only the title.
                Curve oldCurve = curveCollection.Curves[i].Clone();
                Curve newCurve = new Curve(oldCurve.Title);

                for (int j = 0; j < oldCurve.Points.Count; j++)
                {
                    Dictionary<string, double> varDictionary = new Dictionary<string, double>();
                    varDictionary.Add("x", oldCurve.Points[j][0]);
                    varDictionary.Add("y", oldCurve.Points[j][1]);

                    // A new context is built and both expressions are recompiled for every point.
                    // Math and Mathematics are imported so that their static members can be called
                    // inside expressions.
                    ExpressionContext context = new ExpressionContext();
                    context.Imports.AddType(typeof(Math));
                    context.Imports.AddType(typeof(Mathematics));

                    foreach (KeyValuePair<string, double> variable in varDictionary)
                    {
                        context.Variables[variable.Key] = variable.Value;
                    }
                    // A syntax error or an unknown variable in either expression raises a Flee
                    // compile exception here, which stops the evaluation.
                    IGenericExpression<double> eX = context.CompileGeneric<double>(XExpression);
                    IGenericExpression<double> eY = context.CompileGeneric<double>(YExpression);

                    double finalValueX = eX.Evaluate();
                    // Infinity is checked before NaN, but a value is never both, so the order does
                    // not change the result. For example, x = 0 with the X expression 1/x gives
                    // infinity, which is replaced by InfNum.
                    if (double.IsInfinity(finalValueX))
                        finalValueX = InfNum;
                    if (double.IsNaN(finalValueX))
                        finalValueX = UnNum;

                    double finalValueY = eY.Evaluate();
                    if (double.IsInfinity(finalValueY))
                        finalValueY = InfNum;
                    if (double.IsNaN(finalValueY))
                        finalValueY = UnNum;

                    newCurve.AddPoint(finalValueX, finalValueY);
                }

                newCurveCollection.Curves.Add(newCurve);
            }

            Outputs["Result"].SetValue(newCurveCollection);
            Redraw();
            SetAllOutputsReady();
        }
    }
}
