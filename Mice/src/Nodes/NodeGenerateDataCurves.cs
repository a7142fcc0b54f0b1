/*
 * Turns one or more curve collections into a single data table. Every curve adds an X column and a
 * Y column, and row i holds the i-th point of each curve. Column names combine the curve title
 * with the collection's axis title, and a number is added when a name repeats. If Tag is not
 * blank, a Description column comes first and repeats Tag on every row.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace Mice.Nodes
{
    class NodeGenerateDataCurves : Node
    {
        #region Node Properties

        private string dataName = "Curves";
        [DisplayName("Data Name")]
        [Category("Node")]
        [Browsable(true)]
        [Description("The name of the resulting data.")]
        public string DataName
        {
            get
            {
                return dataName;
            }
            set
            {
                dataName = value;
                Invalidate();
            }
        }

        private string tag;
        [DisplayName("Curve Description")]
        [Category("Node")]
        [Browsable(true)]
        [Description("If not empty a column named description will be added with this information.")]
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

        public NodeGenerateDataCurves()
        {
            Name = "Curve Data";
            NodeVersion = "0.1";
            ToolTip = "Creates a new data collection with columns and values taken from the connected curves.";
            Tag = "";
            AddInputMulti<CurveCollection>("Curves");
            AddOutput<DataCollection>("Out");

            NodeType = NodeTypes.Micro;
            MicroIcon = "microRightArrowBitmap";
        }  
        
        public override void Evaluate()
        {
            var curveCollections = Inputs["Curves"].GetValues<CurveCollection>();
            var data = new DataCollection();
            data.Name = DataName;
            var columns = new List<string>();
            var row = new List<string>();
            // A tag made only of spaces counts as empty and adds no column.
            var hasTag = Tag.Trim().Length > 0;
            if (hasTag)
            {
                columns.Add("Description");
            }
            int largestCurve = 0;
            foreach(var collection in curveCollections)
            {
                foreach(var curve in collection.Curves)
                {
                    string columnName = curve.Title + " X [" + collection.XTitle + "]";
                    int num = 2;
                    // Example: two curves titled A with X title t give "A X [t]" and then "A(2) X
                    // [t]". The number keeps rising until the name is unused.
                    while (columns.Contains(columnName))
                    {
                        columnName = curve.Title + "(" + num + ") X [" + collection.XTitle + "]";
                        num++;
                    }
                    columns.Add(columnName);

                    columnName = curve.Title + " Y [" + collection.YTitle+ "]";
                    num = 2;
                    while (columns.Contains(columnName))
                    {
                        columnName = curve.Title + "(" + num + ") Y [" + collection.YTitle + "]";
                        num++;
                    }
                    columns.Add(columnName);

                    // The number of rows is set by the curve with the most points.
                    if (curve.Points.Count > largestCurve)
                    {
                        largestCurve = curve.Points.Count;
                    }
                }
            }
            data.NewDataTable(DataName, columns);
            // With no curves, or only empty curves, the table keeps its header and gets no rows.
            for (int i = 0; i < largestCurve; i++)
            {
                row.Clear();
                if (hasTag)
                {
                    row.Add(Tag);
                }
                // Must walk the collections and curves in the same order as the header loop, so
                // each value falls under its own column.
                foreach (var collection in curveCollections)
                {
                    foreach (var curve in collection.Curves)
                    {
                        if (curve.Points.Count > i)
                        {
                            row.Add(curve.Points[i].X.ToString(CultureInfo.InvariantCulture));
                            row.Add(curve.Points[i].Y.ToString(CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            // Shorter curves are padded with empty cells, so every row has one
                            // cell per column.
                            row.Add("");
                            row.Add("");
                        }
                    }
                }
                data.AddRow(row.ToArray());
            }

            SetRunProgress(100);
            Outputs["Out"].SetValue(data);
            SetAllOutputsReady();
        }
    }
}
