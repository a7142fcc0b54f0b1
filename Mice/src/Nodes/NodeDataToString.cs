/*
 * Reads one cell of the table on the "Data" input and outputs it as text. The row is the 1-based
 * Row. The column is either found by CName, matched without regard to case, or, when SPC is true,
 * given by the 1-based Column. Every property setter refreshes the caption through ShowCondition
 * and then calls Invalidate. Evaluate throws when the column or the cell value cannot be found, so
 * the outputs are marked ready only after a value has been set.
 */
using System;
using System.Data;
using System.Linq;
using Mice.Types;

namespace Mice.Nodes
{
    class NodeDataToString : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Column Name")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Name of the column where the text is located.")]
        public string CName
        {
            get { return cName; }
            set
            {
                cName = value;
                ShowCondition();
                Invalidate();
            }
        }
        private string cName;

        [System.ComponentModel.DisplayName("Use Specific Column Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If TRUE, the column name will be ignored and the value will be selected from a specific column number.")]
        public bool SPC
        {
            get { return spc; }
            set
            {
                spc = value;
                ShowCondition();
                Invalidate();
            }
        }
        private bool spc;

        [System.ComponentModel.DisplayName("Column Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If 'Use Specific Column Number' setting is checked the value will be selected from this column number.")]
        public int Column
        {
            get { return column; }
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
        private int column = 1;

        [System.ComponentModel.DisplayName("Row Number")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The row number where the extracted text is placed.")]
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
        /// <summary>
        /// Holds 0 until the constructor sets Row to 1.
        /// </summary>
        private int row;

        [System.ComponentModel.DisplayName("Show Name")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If TRUE, the column name will be shown in the node.")]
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
        #endregion

        #region Constructors
        public NodeDataToString()
        {
            Name = "Data to Text";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
            this.AddInput<DataCollection>("Data");
            // Set through the properties so that ShowCondition and Invalidate run. SC is still
            // false at this point, so the caption stays empty.
            CName = "";
            Row = 1;
        }

        /// <summary>
        /// Shows "name : row" only when SC is true and clears the caption otherwise. Every setter
        /// calls it, so the caption follows the current settings.
        /// </summary>
        private void ShowCondition()
        {
            if (sc)
            {
                Description = CName + " : " + Row.ToString();
                this.BitmapValueOperator = null;
            }
            else
                Description = "";
        }
        #endregion

        #region Code Execution
        public override void Evaluate()
        {
            System.Data.DataTable dat = Inputs["Data"].GetValue<DataCollection>().Data;
            bool st = false;
            if (!SPC)
            {
                // Columns are checked in table order, and the loop stops at the first match.
                foreach (System.Data.DataColumn c in dat.Columns)
                {
                    if (c.ColumnName.ToLower().Equals(CName.ToLower()))
                    {
                        // Field<string> returns null for a DBNull cell, which leads to the
                        // exception below. A Row past the last row makes the Rows indexer throw.
                        string v = dat.Rows[Row-1].Field<string>(c);
                        if (v == null)
                            throw new Exception("Could not fetch value.");
                        Outputs["Value"].SetValue(v.ToString());
                        st = true;
                        break;
                    }
                }
            }
            else
            {
                // Example: with 3 columns, Column 4 throws "There are only 3 columns.", while
                // Column 3 passes and reads index 2.
                if (dat.Columns.Count < Column)
                    throw new Exception("There are only " + dat.Columns.Count.ToString() + " columns.");
                else
                {
                    string v = dat.Rows[Row-1].Field<string>(Column-1);
                    if (v == null)
                        throw new Exception("Could not fetch value.");
                    Outputs["Value"].SetValue(v.ToString());
                    st = true;
                }
            }

            // st stays false only when no column name matched in the name branch. The number
            // branch either sets st or has already thrown.
            if(!st)
                throw new Exception("Could not find column named '" + CName + "'");
            this.SetAllOutputsReady();
        }

        #endregion
    }
}
