/*
 * Wraps a double input into a DataElement typed as double and tagged with a trimmed column name,
 * storing the number as invariant-culture text.
 */
using Mice.Core.Types;
using System;
using System.Globalization;

namespace Mice.Nodes
{
    class NodeDoubleToDataElement : Node
    {
        string cName;

        [System.ComponentModel.DisplayName("Column Name")]
        [System.ComponentModel.Category("Data Element")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The name of the column the data element should belong to.")]
        public string CName
        {
            get { return cName; }
            // Trimming turns " Width " into "Width"; a null value throws on Trim. Invalidate makes
            // the new name reach the output.
            set { cName = value.Trim(); Invalidate(); }
        }

        public NodeDoubleToDataElement()
        {
            Name = "Number To Data Element";
            NodeVersion = "0.1";
            ToolTip = "Convert a number to a data element.";
            NodeType = NodeTypes.Value;
            Description = ">>";
            AddOutput<DataElement>("Value");
            AddInput<double>("Double");
            cName = "Column";
        }
        public override void Evaluate()
        {
            // Invariant formatting writes 1.5 as "1.5" in every locale, the same form
            // NodeDataToDouble parses back.
            Outputs["Value"].SetValue(new DataElement(typeof(double), CName, Inputs["Double"].GetValue<double>().ToString(CultureInfo.InvariantCulture)));
            SetAllOutputsReady();
        }
    }
}
