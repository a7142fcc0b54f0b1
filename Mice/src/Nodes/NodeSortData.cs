/*
 * Sorts the rows of a data table by up to two columns and can also reorder its columns by header
 * name. Row sorting is written as a DataView sort string built from 1-based column numbers and
 * directions. Column reordering moves each column with SetOrdinal in sorted header order. The
 * view's rows are then copied into a new table, which is published on Out.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Collections.Generic;
using Mice.Types;
using Mice.Properties;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    class NodeSortData : Node
    {
        [DisplayName("Primary Column")]
        [Category("Sort Rows")]
        [Browsable(true)]
        [Description("Sets the primary column to sort the data by. Set to 0 to skip sorting.")]
        public int SCP
        {
            get { return scP; }
            set
            {
                // Column numbers are 1-based and 0 turns sorting off; negative values are ignored
                // and keep the previous number.
                if (value >= 0)
                {
                    scP = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Primary Sort Order")]
        [Category("Sort Rows")]
        [Browsable(true)]
        [Description("Sets the primary column to sort the data by. Set to 0 to skip sorting.")]
        public DataSortDirection SCPO
        {
            get { return scPO; }
            set
            {
                scPO = value;
                Invalidate();
            }
        }

        [DisplayName("Secondary Column")]
        [Category("Sort Rows")]
        [Browsable(true)]
        [Description("Sets the secondary column to sort the data by. Set to 0 to skip sorting.")]
        public int SCS
        {
            get { return scS; }
            set
            {
                if (value >= 0)
                {
                    scS = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Secondary Sort Order")]
        [Category("Sort Rows")]
        [Browsable(true)]
        [Description("Sets the secondary column to sort the data by. Set to 0 to skip sorting.")]
        public DataSortDirection SCSO
        {
            get { return scSO; }
            set
            {
                scSO = value;
                Invalidate();
            }
        }

        [DisplayName("Order Column Headers")]
        [Category("Sort Columns")]
        [Browsable(true)]
        [Description("If set to true, the columns will be ordered by their header names.")]
        public bool SCH
        {
            get { return sCH; }
            set
            {
                sCH = value;
                Invalidate();
            }
        }

        [DisplayName("Column Sort Order")]
        [Category("Sort Columns")]
        [Browsable(true)]
        [Description("Sets the order to sort the columns by.")]
        public DataSortDirection SCHO
        {
            get { return sCHO; }
            set
            {
                sCHO = value;
                Invalidate();
            }
        }

        /// <summary>
        /// Both sort directions default to Ascending, the first enum member, and the column numbers
        /// default to 0, so a new node leaves row order unchanged.
        /// </summary>
        int scP;
        DataSortDirection scPO;
        int scS;
        DataSortDirection scSO;
        bool sCH;
        DataSortDirection sCHO;

        public NodeSortData() : base()
        {
            Name = "Sort";
            NodeVersion = "1.0";
            ToolTip = "Sort a data collection.";

            this.AddOutput<DataCollection>("Out");
            this.AddInput<DataCollection>("In");
        }

        public override void Evaluate()
        {
            // All work is done on a clone of the input, which is then given a new Data table from
            // the view.
            DataCollection input = Inputs["In"].GetValue<DataCollection>().Clone();
            DataView view = new DataView(input.Data);
            // The sort string uses DataView syntax; for example, primary column 2 ascending and
            // secondary column 1 descending give "Age asc, Name desc".
            string sort = "";

            if (SCP > 0)
            {
                // A column number past the last column throws from the Columns indexer.
                sort += input.Data.Columns[SCP - 1].ColumnName.ToString();
                if (SCPO == DataSortDirection.Ascending) sort += " asc";
                else sort += " desc";
                // The secondary column only counts when a primary column is set, so SCP = 0 with
                // SCS = 2 sorts nothing.
                if (SCS > 0)
                {
                    sort += ", " + input.Data.Columns[SCS - 1].ColumnName.ToString();
                    if (SCSO == DataSortDirection.Ascending) sort += " asc";
                    else sort += " desc";
                }
            }
            List<string> colNames = new List<string>();

            for (int i = 0; i < input.Data.Columns.Count; i++)
            {
                colNames.Add(input.Data.Columns[i].ColumnName.ToString());
            }

            if (SCH)
            {
                // Headers are sorted with List.Sort's default string comparison, then reversed for
                // Descending.
                colNames.Sort();

                if (SCHO == DataSortDirection.Descending)
                    colNames.Reverse();

                // Each header in turn is moved to position j, so after the loop the columns stand
                // in exactly the sorted order.
                int j = 0;
                foreach (string colName in colNames)
                {
                    input.Data.Columns[colName].SetOrdinal(j);
                    j++;
                }
            }

            // With an empty sort string, view.Sort is left unset and the rows keep their order,
            // but ToTable still produces the output table.
            if (sort != "")
            {
                view.Sort = sort;
            }
            input.Data = view.ToTable();

            Outputs["Out"].SetValue(input);
            SetAllOutputsReady();
        }

        public enum DataSortDirection
        {
            Ascending, Descending
        }
    }
}
