/*
 * Turns a table input into a curve collection that holds exactly one curve. Two configured 1-based
 * columns are read row by row, and each pair of cells is parsed into one point. The title and axis
 * properties only label the output, and changing any property invalidates the node. Evaluate works
 * on a clone of the input, checks both column indices, walks every row, then sets the collection
 * on "Out", reports full progress and marks the outputs ready. The cell being parsed is held in
 * the fields x, y and s, which each cell overwrites.
 */
using Mice.Types;
using System;
using System.ComponentModel;
using System.Data;
using System.Globalization;

#pragma warning disable CS1591

namespace Mice.Nodes
{
    /// <summary>
    /// Builds a single curve from two 1-based table columns: each row gives one point (x, y).
    /// </summary>
    class NodeDataToCurve : Node
    {
        [DisplayName("Title")]
        [Category("Curve")]
        [Browsable(true)]
        [Description("Set the name of the resulting curve.")]
        public string CurveTitle
        {
            get { return curveTitle; }
            set
            {
                curveTitle = value;
                Invalidate();
            }
        }

        [DisplayName("X Axis")]
        [Category("Curve")]
        [Browsable(true)]
        [Description("Set the title of the X axis.")]
        public string XAxis
        {
            get { return xAxis; }
            set
            {
                xAxis = value;
                Invalidate();
            }
        }

        [DisplayName("Y Axis")]
        [Category("Curve")]
        [Browsable(true)]
        [Description("Set the title of the Y axis.")]
        public string YAxis
        {
            get { return yAxis; }
            set
            {
                yAxis = value;
                Invalidate();
            }
        }

        [DisplayName("X Column")]
        [Category("Data")]
        [Browsable(true)]
        [Description("Set the column index of the data table for the X axis.")]
        public int XColumn
        {
            get { return xColumn; }
            set
            {
                // Values below 1 are ignored, so the column index stays 1-based and never drops
                // below 1.
                if (value >= 1)
                {
                    xColumn = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Y Column")]
        [Category("Data")]
        [Browsable(true)]
        [Description("Set the column index of the data table for the Y axis.")]
        public int YColumn
        {
            get { return yColumn; }
            set
            {
                // As with XColumn, values below 1 are ignored; nothing stops X and Y from naming
                // the same column, which gives points where y equals x.
                if (value >= 1)
                {
                    yColumn = value;
                    Invalidate();
                }
            }
        }

        string curveTitle = "";
        string xAxis = "";
        string yAxis = "";
        /// <summary>
        /// With these defaults the first column is X and the second is Y, so a two-column table
        /// needs no setup.
        /// </summary>
        int xColumn = 1;
        int yColumn = 2;
        /// <summary>
        /// These fields are overwritten for every cell, so after a run they still hold the last
        /// row's values, or the string that failed to parse.
        /// </summary>
        double x;
        double y;
        string s;

        public NodeDataToCurve() : base()
        {
            Name = "Data To Curve";
            NodeVersion = "1.0";

            ToolTip = "Extracts two columns of a data collection as a curve of X and Y.";

            this.AddOutput<CurveCollection>("Out");
            this.AddInput<DataCollection>("In");
        }

        public override void Evaluate()
        {
            DataCollection input = Inputs["In"].GetValue<DataCollection>().Clone();
            // CurveTitle names both the collection and its single curve.
            CurveCollection output = new CurveCollection(CurveTitle, XAxis, YAxis);
            Curve curve = new Curve(CurveTitle);

            // Both columns are checked before any row is read, so an out-of-range index fails
            // without producing a partial curve.
            if (XColumn > input.Data.Columns.Count)
                throw new Exception("The column index for the X axis does not exist.");
            if (YColumn > input.Data.Columns.Count)
                throw new Exception("The column index for the Y axis does not exist.");

            // An empty table still yields a collection holding one curve with no points.
            for (int i = 0; i < input.Data.Rows.Count; i++)
            {
                // Cells must be strings that parse as invariant-culture numbers; a null cell or
                // any non-numeric cell aborts the whole conversion.
                s = input.Data.Rows[i].Field<string>(input.Data.Columns[XColumn - 1].ColumnName);
                if (s == null)
                    throw new Exception("Could not fetch value.");
                try
                {
                    // With invariant culture, "1.5" parses and "1,5" fails.
                    x = double.Parse(s, CultureInfo.InvariantCulture);
                }
                catch
                {
                    // The parse error is replaced by this message, so the caller is not told which
                    // row or which value failed.
                    throw new Exception("Column does not contain numbers.");
                }
                s = input.Data.Rows[i].Field<string>(input.Data.Columns[YColumn - 1].ColumnName);
                if (s == null)
                    throw new Exception("Could not fetch value.");
                try
                {
                    y = double.Parse(s, CultureInfo.InvariantCulture);
                }
                catch
                {
                    throw new Exception("Column does not contain numbers.");
                }

                // Points keep the row order; rows are not sorted by x.
                curve.AddPoint(x, y);
            }

            output.Curves.Add(curve);
            // Progress jumps straight to 100 once every row is read; there are no intermediate
            // updates during the loop.
            SetRunProgress(100.0);

            Outputs["Out"].SetValue(output);

            // Outputs are marked ready only after the curve collection has been set on "Out".
            SetAllOutputsReady();
        }
    }
}
