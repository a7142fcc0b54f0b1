/*
 * Wraps the text on the "String" input in a DataElement typed as string and labelled with the
 * column name CName.
 */
using System;
using Mice.Types;
using Mice.Core;
using Mice.Core.Types;

namespace Mice.Nodes
{
    class NodeStringToDataElement : Node
    {
        [System.ComponentModel.DisplayName("Column Name")]
        [System.ComponentModel.Category("Data Element")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The name of the column where the string is placed.")]
        public string CName
        {
            get { return cName; }
            set
            {
                // Trimmed on set, so " Age " and "Age" give the same column name. A null value
                // throws.
                cName = value.Trim();
                Invalidate();
            }
        }
        private string cName;



        public NodeStringToDataElement()
        {
            Name = "Number To Data Element";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            Description = ">>";

            this.AddOutput<DataElement>("Value");
            this.AddInput<string>("String");

            // Set directly, so the default "Column" does not pass through the trimming setter.
            cName = "Column";
        }

        public override void Evaluate()
        {
            Outputs["Value"].SetValue(new Mice.Core.Types.DataElement(typeof(string), CName, Inputs["String"].GetValue<string>().ToString()));
            this.SetAllOutputsReady();
        }
    }
}
