/*
 * Builds a data collection holding one table with a single row from a chosen number of DataElement
 * inputs. Each input supplies one column name and one value, and the table is named after Tag.
 * Changing NumColumns rebuilds every port through UpdateIO. Evaluate then reads the column inputs
 * by their position in the Inputs collection, so UpdateIO must keep adding them before the field
 * inputs.
 */
using Mice.Core.Types;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Mice.Nodes
{
    class NodeDataGenerateDataElements : Node
    {
        #region Node Properties
        private int numColumns = 1;
        [DisplayName("Number of Columns")]
        [Category("Input")]
        [Browsable(true)]
        [Description("Set the number of columns in the output data table.")]
        public int NumColumns
        {
            get
            {
                return numColumns;
            }
            set
            {
                // Zero or negative counts are dropped without error and the previous count stays,
                // so there is always at least one column input.
                if (value > 0)
                {
                    numColumns = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }

        private string tag;
        [DisplayName("Dataset Name")]
        [Category("Node")]
        [Browsable(true)]
        [Description("This is the name applied to the resulting data collection.")]
        public string Tag
        {
            get
            {
                return tag;
            }
            set
            {
                tag = value;
                Invalidate();
            }
        }
        #endregion

        public NodeDataGenerateDataElements()
        {
            Name = "Generate Data";
            Tag = "New Data";
            NodeVersion = "0.1";
            ToolTip = "Creates a new data collection with columns and values taken from the connected data elements.";
            Tag = "New Data";
            UpdateIO();
        }

        /// <summary>
        /// Ports are rebuilt from scratch in a fixed order: the output, then inputs Column 1 to
        /// Column NumColumns, then the field inputs. Evaluate depends on this order.
        /// </summary>
        void UpdateIO()
        {
            RemoveAllIO();
            AddOutput<DataCollection>("Out");
            for (int i = 1; i <= NumColumns; i++)
            {
                AddNumberedInput<DataElement>("Column", i);
            }
            AddFieldInputs();
        }

        public override void Evaluate()
        {
            var data = new DataCollection();
            data.Name = Tag;
            var columns = new List<string>();
            var values = new List<string>();
            // This walks the column inputs in dictionary order; the field inputs follow them and
            // are not read here.
            for (var i = 0; i < NumColumns; i++)
            {
                // Example: with NumColumns set to 3 this reads positions 0, 1 and 2, which are
                // Column 1, Column 2 and Column 3.
                var element = Inputs.ElementAt(i).Value.GetValue<DataElement>();
                if (!columns.Contains(element.ColumnName))
                {
                    columns.Add(element.ColumnName);
                }
                else
                {
                    // Duplicates are rejected, not renamed, because the column list and the value
                    // list must pair up by index to form the single row.
                    throw new Exception("Conflicting column name: '" + element.ColumnName + "', each data element needs to have a uniqe column name");
                }
                values.Add(element.Value);
            }
            // The table and its one row are both addressed by Tag. Values follow the same order as
            // the columns collected above.
            data.NewDataTable(Tag, columns);
            data.AddRow(Tag, values.ToArray());

            SetRunProgress(100);
            Outputs["Out"].SetValue(data);
            SetAllOutputsReady();
        }
    }
}
