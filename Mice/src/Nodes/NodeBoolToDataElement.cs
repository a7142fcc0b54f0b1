/*
 * Wraps a boolean input into a DataElement typed as bool and tagged with a column name, keeping
 * the value as its text form so data-table nodes further along can take it in.
 */
using Mice.Core.Types;
using System;

namespace Mice.Nodes
{
    class NodeBoolToDataElement : Node
    {
        string cName;

        [System.ComponentModel.DisplayName("Column Name")]
        [System.ComponentModel.Category("Data Element")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The name of the column where the bit is placed.")]
        public string CName
        {
            get { return cName; }
            // Trimming turns " Flag " into "Flag", and a null value throws on Trim; Invalidate
            // marks the node for re-evaluation so the new name reaches the output.
            set { cName = value.Trim(); Invalidate(); }
        }

        public NodeBoolToDataElement()
        {
            Name = "Number To Data Element";
            NodeVersion = "0.1";
            ToolTip = "Convert bit (true/false) value to a data element.";
            NodeType = NodeTypes.Value;
            Description = ">>";
            AddOutput<DataElement>("Value");
            AddInput<bool>("Bool");
            cName = "Column";
        }
        public override void Evaluate()
        {
            // bool.ToString yields "True" or "False", so those are the texts stored in the
            // element.
            Outputs["Value"].SetValue(new DataElement(typeof(bool), CName, Inputs["Bool"].GetValue<bool>().ToString()));
            SetAllOutputsReady();
        }
    }
}
