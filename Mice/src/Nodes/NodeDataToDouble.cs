/*
 * Reads one cell from the incoming table and parses it as a double with the invariant culture. The
 * column is chosen by a case-insensitive name match, or by a 1-based column number when SPC is
 * true; the row is 1-based too. Property setters refresh the node caption through ShowCondition
 * and invalidate the node. Evaluate throws when the named column is absent, when the column number
 * exceeds the table width, or when the cell holds no value.
 */
using Mice.Types;
using System;
using System.Data;
using System.Globalization;

namespace Mice.Nodes
{
    class NodeDataToDouble : Node
    {
        string cName;
        bool spc;
        int row;
        /// <summary>
        /// Defaults to 1, so the first column is used until another number is set.
        /// </summary>
        int column = 1;
        bool sc;

        [System.ComponentModel.DisplayName("Column Name")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The name of the column from where the number is extracted.")]
        public string CName
        {
            get { return cName; }
            set { cName = value; ShowCondition(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Use Specific Column Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If checked the column name will be ignored and the value will be selected from a specific column number.")]
        public bool SPC
        {
            get { return spc; }
            set { spc = value; ShowCondition(); Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Column Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If 'Use Specific Column Number' setting is checked the value will be selected from this column number.")]
        public int Column
        {
            get { return column; }
            // Values below 1 are ignored and the previous number is kept, so Column and Row always
            // stay 1-based; setting 0 changes nothing.
            set
            {
                if (value > 0)
                {
                    column = value;
                    ShowCondition();
                    Invalidate();
                }
            }
        }
        [System.ComponentModel.DisplayName("Row Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The number will be selected from this row.")]
        public int Row
        {
            get { return row; }
            set
            {
                if (value > 0)
                {
                    row = value;
                    ShowCondition();
                    Invalidate();
                }
            }
        }
        [System.ComponentModel.DisplayName("Show Name")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If TRUE, the name of the column is displayed on the node.")]
        public bool SC
        {
            get { return sc; }
            set { sc = value; ShowCondition(); Invalidate(); }
        }



        /// <summary>
        /// With SC true, the caption shows the column name and row, e.g. "Price : 3", and
        /// BitmapValueOperator is cleared; otherwise the caption is empty.
        /// </summary>
        void ShowCondition()
        {
            if (sc)
            {
                Description = CName + " : " + Row.ToString();
                BitmapValueOperator = null;
            }
            else
            {
                Description = "";
            }
        }

        public NodeDataToDouble()
        {
            Name = "Data to Number";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
            AddInput<DataCollection>("Data");
            // Both are set through their properties so ShowCondition runs. CName must be non-null
            // because Evaluate calls ToLower on it.
            CName = "";
            Row = 1;
        }
        public override void Evaluate()
        {
            var data = Inputs["Data"].GetValue<DataCollection>().Data;
            bool fC = false;
            if (!SPC)
            {
                foreach (System.Data.DataColumn c in data.Columns)
                {
                    // Both names are lower-cased before comparing, so "Price" matches "PRICE"; the
                    // first matching column wins.
                    if (c.ColumnName.ToLower().Equals(CName.ToLower()))
                    {
                        // Row - 1 turns the 1-based row into a 0-based index. Field<string>
                        // returns null for DBNull and throws if the cell is not a string.
                        var v = data.Rows[Row - 1].Field<string>(c);
                        if (v == null)
                        {
                            throw new Exception("Could not fetch value.");
                        }
                        // The invariant culture keeps "1.5" parsing as 1.5 whatever the machine's
                        // locale.
                        Outputs["Value"].SetValue(double.Parse(v, CultureInfo.InvariantCulture));
                        fC = true;
                        break;
                    }
                }
            }
            else
            {
                // With 3 columns, Column 4 throws, while Column 3 reads index 2.
                if (data.Columns.Count < column)
                {
                    throw new Exception("There are only " + data.Columns.Count + " columns.");
                }
                else
                {        
                    var v = data.Rows[Row - 1].Field<string>(Column-1);
                    if (v == null)
                    {
                        throw new Exception("Could not fetch value.");
                    }
                    Outputs["Value"].SetValue(double.Parse(v, CultureInfo.InvariantCulture));
                    fC = true;
                }
            }
            // fC stays false only when the name search found no matching column.
            if (!fC)
            {
                throw new Exception("Could not find column named '" + CName + "'");
            }
            SetAllOutputsReady();
        }
    }
}
