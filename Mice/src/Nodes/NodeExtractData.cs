/*
 * Copies a rectangular block of cells from the input data collection into a new one. Row and
 * column bounds are 1-based and inclusive, and their setters ignore values below 1. The two
 * Extract Remaining flags replace the stop bound with the last row or column. Evaluate converts
 * the bounds to 0-based indices, rejects empty ranges, copies the selected column names, and then
 * copies each cell as text into a table named by Tag.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows.Forms;
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.DataManagement;
using Mice.Utility.Settings;
using Mice.Utility.UI;
using Rennovia.Licensing;

namespace Mice.Nodes
{
    internal class NodeExtractData : Node
    {
        public enum DataMergeDirection
        {
            Vertical,
            Horizontal
        }

        private string tag;
        [DisplayName("Name")]
        [Category("Data")]
        [Browsable(true)]
        [Description("Set the name of the resulting data collection.")]
        public string Tag 
        {
            get { return tag; }
            set { tag = value; Invalidate(); }
        }

        private int sc = 1;
        [DisplayName("Start Column")]
        [Category("Column Selection")]
        [Browsable(true)]
        [Description("Set the first column to extract. Must be larger or equal to 1.")]
        public int SC 
        {
            get { return sc; }
            // Values of 0 or less are ignored and the previous value is kept; the same rule
            // applies to every bound below.
            set { if (value > 0) { sc = value; Invalidate(); } }
        }

        private int stc = 2;
        [DisplayName("Stop Column")]
        [Category("Column Selection")]
        [Browsable(true)]
        [Description("Set the last column to extract. This value is ignored if 'Extract Remaining Columns' is selected. Must be larger or equal to 1.")]
        public int STC 
        {
            get { return stc; }
            set { if (value > 0) { stc = value; Invalidate(); } }
        }

        private bool erc;
        [DisplayName("Extract Remaining Columns")]
        [Category("Column Selection")]
        [Browsable(true)]
        [Description("If TRUE, the remaining columns after the start column will be extracted and the 'Stop Column' value will be ignored.")]
        public bool ERC
        {
            get { return erc; }
            set { erc = value; Invalidate(); }
        }

        private int sr = 1;
        [DisplayName("Start Row")]
        [Category("Row Selection")]
        [Browsable(true)]
        [Description("Set the first row to extract. Must be larger or equal to 1.")]
        public int SR
        {
            get { return sr; }
            set { if (value > 0) { sr = value; Invalidate(); } }
        }

        private int str = 2;
        [DisplayName("Stop Row")]
        [Category("Row Selection")]
        [Browsable(true)]
        [Description("Set the last row to extract. This value is ignored if 'Extract Remaining Rows' is selected. Must be larger or equal to 1.")]
        public int STR
        {
            get { return str; }
            set { if (value > 0) { str = value; Invalidate(); } }
        }

        private bool err;
        [DisplayName("Extract Remaining Rows")]
        [Category("Row Selection")]
        [Browsable(true)]
        [Description("If TRUE, the remaining rows after the start row will be extracted and the 'Stop Row' value will be ignored.")]
        public bool ERR
        {
            get { return err; }
            set { err = value; Invalidate(); }
        }

        public NodeExtractData()
        {
            Name = "Extract";
            NodeVersion = "1.0";
            ToolTip = "Extracts a subset of a data collection.";
            AddOutput<DataCollection>("Out");
            AddInput<DataCollection>("In");

            Tag = "Extracted Data";
        }

        public override void Evaluate()
        {
            var data = Inputs["In"].GetValue<DataCollection>().Clone();

            // Adjust for difference in indexation (starts at 1)
            int startColumn = SC - 1;
            // For example, SC 2 and STC 4 give indices 1 to 3, which is three columns. With ERC
            // set and five columns, the end index becomes 4.
            int endColumn = ERC ? data.Data.Columns.Count - 1 : STC - 1;
            // Row 1 is the table's first data row, since column names are taken separately and are
            // not counted as a row.
            int startRow = SR - 1;
            int endRow = ERR ? data.Data.Rows.Count - 1 : STR - 1;

            // Calculate column and row number
            int column_number = endColumn - startColumn + 1;
            // A stop bound before the start bound gives a count below one; for example, SR 5 and
            // STR 3 give 2 - 4 + 1 = -1 rows.
            int row_number = endRow - startRow + 1;

            // Threshold column and row number
            if (column_number < 1) {
                throw new Exception("The number of selected columns is less than one.");
            }
            if (row_number < 1) {
                throw new Exception("The number of selected rows is less than one.");
            }

            var result = new DataCollection();
            result.Name = Tag;

            var cols = new List<string>();
            // Bounds past the end of the table are not checked here; they throw from the DataTable
            // indexers during copying.
            for (int i = startColumn; i <= endColumn; i++) {
                cols.Add(data.Data.Columns[i].ColumnName);
            }

            // The table is named from the tag field, the same text that was assigned to the
            // collection name.
            result.NewDataTable(tag, cols);

            for (int i = 0; i < row_number; i++) {
                string[] values = new string[column_number];
                for (int j = 0; j < column_number; j++) {
                    // Each cell is passed to AddRow as its ToString text, whatever its column type
                    // was.
                    values[j] = data.Data.Rows[startRow + i][startColumn + j].ToString();
                }
                result.AddRow(values);
            }

            // Progress jumps straight to 100 once all rows are copied.
            SetRunProgress(100);
            Outputs["Out"].SetValue(result);
            SetAllOutputsReady();
        }
    }
}
