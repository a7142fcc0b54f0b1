/*
 * Outputs the constant text held in V. VariableName and SC only control the caption, and
 * IsBatchVariable is a stored flag. None of them change what Evaluate outputs.
 */
using System;

namespace Mice.Nodes
{
    class NodeGenerateString : Node
    {
        #region Properties
        [System.ComponentModel.DisplayName("Value")]
        [System.ComponentModel.Category("String")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Text string value.")]
        public string V
        {
            get { return v; }
            set
            {
                v = value;
                Invalidate();
            }
        }
        private string v;


        [System.ComponentModel.DisplayName("Name")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the name of this value. If you are using this as a batch variable make sure it is uniqe for the process.")]
        public string VariableName
        {
            get { return variableName; }
            set
            {
                variableName = value.Trim();
                ShowCondition();
            }
        }
        private string variableName = "String";

        /// <summary>
        /// Shows VariableName when SC is true and clears the caption otherwise.
        /// </summary>
        private void ShowCondition()
        {
            if (sc)
            {
                Description = VariableName;
                this.BitmapValueOperator = null;
            }
            else
                Description = "";
        }

        [System.ComponentModel.DisplayName("Show Name")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should the name be shown.")]
        public bool SC
        {
            get { return sc; }
            set
            {
                sc = value; ShowCondition();
            }
        }
        private bool sc;

        [System.ComponentModel.DisplayName("Enable Batching")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If true the variable will be available when batching.")]
        public bool IsBatchVariable
        {
            get { return isBatchVariable; }
            set { isBatchVariable = value; }
        }
        private bool isBatchVariable;
        #endregion

        #region Constructors
        public NodeGenerateString()
        {
            Name = "String";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;

            this.AddOutput<string>("Value");
            // Set through the property, so until a value is entered the output is the empty string
            // rather than null.
            V = "";
        }
        #endregion

        #region Code Execution
        public override void Evaluate()
        {
            Outputs["Value"].SetValue(v);
            this.SetAllOutputsReady();
        }
        #endregion


    }
}
