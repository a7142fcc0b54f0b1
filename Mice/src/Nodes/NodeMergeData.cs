/*
 * Merges the data collections connected to one multi-input into a single collection named by Tag.
 * A vertical merge stacks rows and a horizontal merge places columns side by side. Each property
 * setter stores its value and then calls Invalidate. Evaluate passes the inputs and the current
 * settings to the static MergeData and publishes its result on the Out output.
 */
using Serilog;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Linq;

namespace Mice.Nodes
{
    class NodeMergeData : Node
    {
        public enum DataMergeDirection
        {
            Vertical,
            Horizontal
        }

        private String tag;

        [DisplayName("Dataset Name")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("This is the name the resulting data collection.")]
        public string Tag { get => tag; set { tag = value; Invalidate(); } }

        private DataMergeDirection md;

        [DisplayName("Add Collection Column")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("Adds a column with the name of the collection the row belongs to.")]
        public bool ACC { get => acc; set { acc = value; Invalidate(); } }

        /// <summary>
        /// Defaults to true, so a new node adds the collection-name column unless the option is
        /// switched off.
        /// </summary>
        bool acc = true;

        [DisplayName("Merge Direction")]
        [Category("Merge")]
        [Browsable(true)]
        [Description("This is the direction the merge will be performed, a vertical merge will merge rows with the same column layout and a horizontal merge will add columns to the collection.<br><br><b>Note:</b> <i>A vertical merge requires the connected data collections to have the same number of columns and a horizontal merge requires the same number of rows in each collection.</i>")]
        public DataMergeDirection MD { get => md; set { md = value; Invalidate(); } }

        public NodeMergeData()
        {
            Name = "Merge";

            NodeVersion = "0.1";

            ToolTip = "Merges a number of data collections into one data collection.";

            AddOutput<Types.DataCollection>("Out");
            AddInputMulti<Types.DataCollection>("In");

            Tag = "Merged Data";
        }

        public override void Evaluate()
        {
            SetRunProgress(100);
            Outputs["Out"].SetValue(MergeData(Inputs["In"].GetValues<Types.DataCollection>(), tag, md, acc));
            SetAllOutputsReady();
        }

        /// <summary>
        /// An empty input list throws when First is called.
        /// </summary>
        public static Types.DataCollection MergeData(List<Types.DataCollection> collection, String tag, DataMergeDirection mergeDirection, bool addCollectionColumn)
        {
            Mice.Types.DataCollection rs = new Types.DataCollection();
            rs.Name = tag;

            if (mergeDirection == DataMergeDirection.Vertical)
            {
                Types.DataCollection t = collection.First();

                List<String> columns = new List<string>();

                // cOff is the column count every input must have. rOff is the index where name
                // lookups in columns start, which skips the added column.
                int cOff = 0;
                int rOff = 0;

                for (int i = 0; i < t.Data.Columns.Count; i++)
                {
                    columns.Add(t.Data.Columns[i].ColumnName);
                }

                // Example: with the flag set, a first input with columns A, B gives columns
                // Collection Name, A, B, with cOff 2 and rOff 1. If the first input already starts
                // with Collection Name, or the flag is off, columns stay as they are and each
                // input must carry all of them.
                if (!columns.First().Equals("Collection Name") && addCollectionColumn)
                {
                    columns.Insert(0, "Collection Name");
                    cOff = columns.Count - 1;
                    rOff = 1;
                }
                else
                {
                    cOff = columns.Count;
                }

                rs.NewDataTable(tag, columns);

                foreach (Types.DataCollection tab in collection)
                {

                    // A count check alone would accept different column names. The name check
                    // below rejects those, and input columns are copied by name, not by
                    // position.
                    if (tab.Data.Columns.Count != cOff)
                    {
                        throw new Exception("Column mismatch, please use seperate merge nodes for different kind of data.");
                    }

                    for (int i = 0; i < tab.Data.Columns.Count; i++)
                    {
                        if (!columns.Contains(tab.Data.Columns[i].ColumnName))
                        {
                            throw new Exception("Column mismatch, please use seperate merge nodes for different kind of data.");
                        }
                    }

                    for (int i = 0; i < tab.Data.Rows.Count; i++)
                        {
                        DataRow row = tab.Data.Rows[i];
                        object[] newRow = new object[columns.Count];
                        // Slot 0 gets the input's name. When no column was added, the value copied
                        // to index 0 below replaces it.
                        newRow[0] = tab.Name;

                        for (int ca = 0; ca < row.ItemArray.Length; ca++)
                        {
                            // Values are placed by name, searching from rOff on. An input with
                            // columns B, A and row 2, 1 still yields name, 1, 2 in the example
                            // above. Values keep their original objects.
                            newRow[columns.IndexOf(tab.Data.Columns[ca].ColumnName, rOff)] = row.ItemArray[ca];
                        }

                        rs.AddRow(tag, newRow);
                    }
                }
            }
            else if (mergeDirection == DataMergeDirection.Horizontal)
            {

                List<String> columns = new List<string>();

                List<Types.DataCollection> inputs = collection;

                int rows = inputs.First().Data.Rows.Count;
                // Counts how often each column name has been seen, so repeated names get a suffix:
                // across three inputs, Area becomes Area, then Area (2), then Area (3).
                Dictionary<String, int> existing = new Dictionary<string, int>();

                foreach (Types.DataCollection tab in inputs)
                {
                    // Every input must have as many rows as the first one, because rows are joined
                    // by position.
                    if (tab.Data.Rows.Count != rows)
                    {
                        throw new Exception("Row count mismatch, in horizontal merge mode each table must have the same number of rows.");
                    }

                    foreach (DataColumn col in tab.Data.Columns)
                    {
                        String newName = col.ColumnName;

                        if (!existing.ContainsKey(newName))
                        {
                            existing.Add(newName, 1);
                        }
                        else
                        {
                            existing[newName]++;
                            newName = newName + " (" + existing[newName].ToString() + ")";
                        }

                        columns.Add(newName);
                    }
                }

                rs.NewDataTable(tag, columns);

                for (int i = 0; i < rows; i++)
                {
                    DataRow nr = rs.Data.NewRow();

                    int col = 0;

                    foreach (Types.DataCollection dc in inputs)
                    {
                        foreach (DataColumn dcol in dc.Data.Columns)
                        {
                            // Fills the new row left to right in input and column order, which
                            // matches the order the names were added to columns. Values are stored
                            // as strings.
                            nr[col] = dc.Data.Rows[i][dcol.ColumnName].ToString();

                            col++;
                        }
                    }

                    rs.Data.Rows.Add(nr);


                }
            }

            return rs;

        }

    }
}
