/*
 * Transposes a data table, so each input column becomes an output row and each input row becomes
 * an output column. Output columns are named by row number or, with FirstRow, by the first
 * column's values; in that case the first column is used only for names and is not emitted as a
 * row. An optional leading column keeps the original headers.
 */
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Mice.Types;
using Mice.Properties;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeTransposeData : Node
    {
        [DisplayName("Column Names")]
        [Category("Data")]
        [Browsable(true)]
        [Description("Specify a naming convention for the new columns. Numbered will number each column, while FirstRow will use the first row as column headers instead of data.")]
        public NamingType ColumnName
        {
            get { return columnName; }
            set
            {
                columnName = value;
                Invalidate();
            }
        }

        [DisplayName("Save Column Headers as First Column")]
        [Category("Data")]
        [Browsable(true)]
        [Description("If set to true, the first column will contain the column headers of the original data. If set to false, the headers are lost after transposing.")]
        public bool SaveHeaders
        {
            get { return saveHeaders; }
            set
            {
                saveHeaders = value;
                Invalidate();
            }
        }

        NamingType columnName;
        /// <summary>
        /// Headers are kept by default, and naming defaults to Numbered, the first enum member.
        /// </summary>
        bool saveHeaders = true;
        protected internal enum NamingType { Numbered, FirstRow };

        public NodeTransposeData() : base()
        {
            Name = "Transpose";
            NodeVersion = "0.1";
            ToolTip = "Transposes data table.";

            this.AddInput<DataCollection>("In");
            this.AddOutput<DataCollection>("Out");
        }

        public override void Evaluate()
        {
            DataCollection input = Inputs["In"].GetValue<DataCollection>().Clone();
            DataCollection output = new DataCollection();

            output.Name = input.Name;
            List<string> columns = new List<string>();

            if (SaveHeaders)
                columns.Add("Column Headers");

            if (ColumnName == NamingType.Numbered)
            {
                // Numbered names start at 0, so three input rows give columns 0, 1 and 2.
                for (int i = 0; i < input.Data.Rows.Count; i++)
                    columns.Add(i.ToString());
            }
            else
            {
                // FirstRow uses each row's first-column value, as text, to name the output column
                // for that row.
                for (int i = 0; i < input.Data.Rows.Count; i++)
                    columns.Add(input.Data.Rows[i][0].ToString());
            }

            output.NewDataTable(input.Data.TableName, columns);
            foreach (DataColumn col in input.Data.Columns)
            {
                // This will skip the first row if used for naming columns instead.
                if (!(col.ColumnName == input.Data.Columns[0].ColumnName & ColumnName == NamingType.FirstRow))
                {
                    // Each output row is one input column: optionally its header, then its value
                    // from every input row, in row order.
                    List<string> row = new List<string>();

                    if (SaveHeaders)
                        row.Add(col.ColumnName);

                    for (int i = 0; i < input.Data.Rows.Count; i++)
                    {
                        // Values are copied as text via ToString, whatever the column type.
                        row.Add(input.Data.Rows[i][col.ColumnName].ToString());
                    }
                    output.AddRow(row);
                }
            }
            
            // Progress is reported as complete once all rows are built.
            SetRunProgress(100.0);

            Outputs["Out"].SetValue(output);
            SetAllOutputsReady();
        }
    }
}
