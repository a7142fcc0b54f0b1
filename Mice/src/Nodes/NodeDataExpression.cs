/*
 * Evaluates one Flee expression for each row of an input data table and collects the results in a
 * single column. Each row's cells are parsed as invariant-culture numbers and bound as c1, c2 and
 * so on, and the 1-based row index is bound as ri. The extra numeric inputs n1.. and bit inputs
 * b1.. are bound as constants. Infinite, undefined and unparseable values are replaced by
 * configurable numbers. OutType decides whether the result column is returned as a new table,
 * appended to a copy of the input, or written over one of its columns.
 */
using Flee.PublicTypes;
using Mice.Types;
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Data;
using System.Globalization;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeDataExpression : Node
    {
        [DisplayName("Expression")]
        [Category("Expression")]
        [Browsable(true)]
        [Description("The expression which should be calculated on the data columns.")]
        public string Expression
        {
            get { return expression; }
            set
            {
                expression = value.Trim();
                Invalidate();
            }
        }

        [DisplayName("Numbers")]
        [Category("Inputs")]
        [Browsable(true)]
        [Description("The number of input numbers.")]
        public int NumNum
        {
            get { return numNum; }
            set
            {
                if (value >= 0)
                {
                    // Numbers and bits together are capped at 25 inputs besides In; for example,
                    // with 10 bits, asking for 20 numbers stores 15. Negative values are ignored
                    // and leave the count unchanged.
                    if (value + NumBits >= 26)
                        value = 25 - NumBits;
                    numNum = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        [DisplayName("Bits")]
        [Category("Inputs")]
        [Browsable(true)]
        [Description("The number of input bits.")]
        public int NumBits
        {
            get { return numBits; }
            set
            {
                if (value >= 0)
                {
                    // This mirrors the cap in NumNum, so whichever count is set second is the one
                    // that gets trimmed.
                    if (value + NumNum >= 26)
                        value = 25 - NumNum;
                    numBits = value;
                    UpdateInputs();
                    Invalidate();
                }
            }
        }

        [DisplayName("Output Type")]
        [Category("Result")]
        [Browsable(true)]
        [Description("Overwrite results to a specific column, Append to the end, or output as New data collection.")]
        public OutputType OutType
        {
            get { return outType; }
            set
            {
                outType = value;
                Invalidate();
            }
        }

        [DisplayName("Column Header")]
        [Category("Result")]
        [Browsable(true)]
        [Description("Header name for results column.")]
        public string ColumnName
        {
            get { return columnName; }
            set
            {
                columnName = value;
                Invalidate();
            }
        }

        [DisplayName("Set Infinity To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should Infity be set to.")]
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

        [DisplayName("Set Strings To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("What value should strings be set to.")]
        public float StrNum
        {
            get { return strNum; }
            set
            {
                strNum = value;
                Invalidate();
            }
        }

        [DisplayName("Overwrite To Column")]
        [Category("Overwrite")]
        [Browsable(true)]
        [Description("Overwrite to specified column.")]
        public int OColumn
        {
            get
            {
                return oColumn;
            }
            set
            {
                oColumn = value;
                Invalidate();
            }
        }

        [DisplayName("New Table name")]
        [Category("New")]
        [Browsable(true)]
        [Description("If New is selected, this is the name of the new data collection.")]
        public string DataName
        {
            get { return dataName; }
            set
            {
                dataName = value;
                Invalidate();
            }
        }

        string expression = "c1";
        protected internal enum OutputType
        {
            Overwrite,
            Append,
            New
        }
        int numNum;
        int numBits;
        float infNum;
        float unNum;
        float strNum;
        OutputType outType = OutputType.New;
        string columnName = "Results Column";
        /// <summary>
        /// OColumn is 1-based, so 1 overwrites the first column.
        /// </summary>
        int oColumn = 1;
        string dataName = "Results";

        /// <summary>
        /// s and value hold the text and the parsed number of the most recently read cell during
        /// Evaluate.
        /// </summary>
        public string s;
        public double value;

        public NodeDataExpression() : base()
        {
            Name = "Expression";
            NodeVersion = "0.1";
            ToolTip = "Calculates new column data with a user defined expression. Expressions can contain variables from several columns, and can be output either in the original data collection or as a new single column data collection. Columns are accessed through c1, c2, c3, ..., while the row index is accessed by ri.";

            this.AddOutput<DataCollection>("Result");
            UpdateInputs();
        }

        /// <summary>
        /// Rebuilds the input ports from scratch: In first, then n1..nNumNum as doubles and
        /// b1..bNumBits as booleans, each numbered from 1. It is called from the constructor and
        /// whenever either count changes.
        /// </summary>
        void UpdateInputs()
        {
            RemoveInputs();
            this.AddInput<DataCollection>("In");

            int n = 1;
            for (int i = 0; i < numNum; i++)
            {
                this.AddInput<double>("n" + n.ToString());
                n++;
            }

            n = 1;
            for (int i = 0; i < numBits; i++)
            {
                this.AddInput<bool >("b" + n.ToString());
                n++;
            }
        }

        public override void Evaluate()
        {
            // Append and Overwrite edit this clone and then clone it again into the output.
            DataCollection input = Inputs["In"].GetValue<DataCollection>().Clone();
            DataCollection output = new DataCollection();

            output.Name = DataName;
            List<string> header = new List<string>();
            header.Add(ColumnName);
            // The result table always starts as one column named ColumnName in a table named
            // DataName. For New it is output as is.
            output.NewDataTable(DataName, header);

            Dictionary<string, double> inputValues = new Dictionary<string, double>();
            Dictionary<string, bool> inputBits = new Dictionary<string, bool>();
            // Port types pick out the extra inputs: double ports become numeric variables and bool
            // ports become bits. The DataCollection In port matches neither and is skipped. Port
            // titles such as n1 or b2 become the variable names.
            foreach (var item in Inputs.Values)
            {
                if (item.ValueType == typeof(double))
                {
                    inputValues.Add(item.Title, item.GetValue<double>());
                }
                else if (item.ValueType == typeof(bool))
                {
                    inputBits.Add(item.Title, item.GetValue<bool>());
                }
            }

            for (int i = 0; i < input.Data.Rows.Count; i++)
            {
                // A fresh context is built and the expression is recompiled for every row.
                ExpressionContext context = new ExpressionContext();
                context.Imports.AddType(typeof(Math));
                context.Imports.AddType(typeof(Mathematics));
                Dictionary<string, double> varDictionary = new Dictionary<string, double>();
                // ri counts rows from 1, so the first row has ri = 1.
                varDictionary.Add("ri", i + 1);
                int c = 1;
                List<string> row = new List<string>();
                for (int j = 0; j < input.Data.Columns.Count; j++)
                {
                    // Cells are read as strings; a null cell aborts the whole evaluation.
                    s = input.Data.Rows[i].Field<string>(input.Data.Columns[j].ColumnName);
                    if (s == null)
                        throw new Exception("Could not fetch value.");
                    try
                    {
                        // Parsing uses the invariant culture, so "2.5" is read with a dot whatever
                        // the locale. Text such as "abc" fails to parse and becomes StrNum.
                        value = double.Parse(s, CultureInfo.InvariantCulture);
                    }
                    catch
                    {
                        value = StrNum;
                    }
                    // Column variables follow column order, so the third column is c3 whatever its
                    // header.
                    varDictionary.Add("c" + c.ToString(), value);
                    c++;
                }
                foreach (KeyValuePair<string, double> variable in varDictionary)
                {
                    context.Variables[variable.Key] = variable.Value;
                }
                foreach (KeyValuePair<string, double> variable in inputValues)
                {
                    context.Variables[variable.Key] = variable.Value;
                }
                foreach (KeyValuePair<string, bool> variable in inputBits)
                {
                    // Bits enter expressions as numbers, with true as 1.0 and false as 0.0. For
                    // example, with c1 = 4 and b1 true, c1 * 2 + b1 gives 9.
                    context.Variables[variable.Key] = variable.Value ? 1.0 : 0.0;
                }
                // A compile error, such as a reference to c5 in a four-column table, is thrown
                // from here.
                IGenericExpression<double> e = context.CompileGeneric<double>(Expression);
                double finalValue = e.Evaluate();
                // Infinite results become InfNum and NaN results become UnNum before the value is
                // stored as invariant-culture text.
                if (double.IsInfinity(finalValue))
                    finalValue = InfNum;
                if (double.IsNaN(finalValue))
                    finalValue = UnNum;
                row.Add(finalValue.ToString(CultureInfo.InvariantCulture));
                // row is recreated for each input row, so each result row holds exactly one value.
                output.AddRow(row.ToArray());
            }


            switch (OutType)
            {
                // Append adds a string column named ColumnName to the cloned input and copies
                // result i into row i. The row counts match because one result row was produced
                // per input row.
                case OutputType.Append:
                    DataColumn resultColumn = input.Data.Columns.Add(ColumnName, typeof(string));
                    for (int i = 0; i < input.Data.Rows.Count; i++)
                    {
                        input.Data.Rows[i][resultColumn] = output.Data.Rows[i].Field<string>(output.Data.Columns[0].ColumnName);
                    }
                    output = input.Clone();
                    break;

                // Overwrite renames column OColumn (1-based) to ColumnName and writes each result
                // into it. A column number past the last column is rejected.
                case OutputType.Overwrite:
                    if (OColumn > input.Data.Columns.Count)
                        throw new Exception("The column to overwrite doesn't exist.");
                    input.Data.Columns[oColumn - 1].ColumnName = ColumnName;
                    for (int i = 0; i < input.Data.Rows.Count; i++)
                    {
                        input.AddData(oColumn - 1, i, output.Data.Rows[i].Field<string>(output.Data.Columns[0].ColumnName));
                    }
                    output = input.Clone();
                    break;

                // New keeps the single-column result table built above.
                default:
                    break;
            }
            Outputs["Result"].SetValue(output);
            Redraw();
            SetAllOutputsReady();
        }
    }
}
