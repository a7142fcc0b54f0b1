/*
 * Source node that emits the fixed double set through V and has no inputs. VariableName and SC
 * only affect the caption, through ShowCondition. IsBatchVariable is stored here but is not read
 * by Evaluate.
 */
using System;

namespace Mice.Nodes
{
    class NodeGenerateDouble : Node
    {
        string variableName = "Number";
        double v;
        bool sc;
        private bool isBatchVariable;

        [System.ComponentModel.DisplayName("Value")]
        [System.ComponentModel.Category("Number")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Value of the output.")]
        public double V
        {
            get { return v; }
            // Only the value setter invalidates, since a changed number must be re-emitted; the
            // name and SC setters only redraw the caption text.
            set { v = value; Invalidate(); }
        }
        [System.ComponentModel.DisplayName("Name")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the name of this value. If you are using this as a batch variable make sure it is uniqe for the process.")]
        public string VariableName
        {
            get { return variableName; }
            // Trimming turns " Number " into "Number"; a null value throws on Trim.
            set { variableName = value.Trim(); ShowCondition(); }
        }
        [System.ComponentModel.DisplayName("Show Name")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should the name be shown.")]
        public bool SC
        {
            get { return sc; }
            set { sc = value; ShowCondition(); }
        }
        [System.ComponentModel.DisplayName("Enable Batching")]
        [System.ComponentModel.Category("Variable")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If true the variable will be available when batching.")]
        public bool IsBatchVariable { get => isBatchVariable; set => isBatchVariable = value; }

        /// <summary>
        /// With SC true, the caption shows the variable name and BitmapValueOperator is cleared;
        /// otherwise the caption is empty.
        /// </summary>
        void ShowCondition()
        {
            if (sc)
            {
                Description = VariableName;
                BitmapValueOperator = null;
            }
            else
            {
                Description = "";

            }
        }

        public NodeGenerateDouble()
        {
            Name = "Number";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Value;
            AddOutput<double>("Value");
        }
        public override void Evaluate()
        {
            // Emits the backing field directly, so the output is the last value set through V, 0
            // by default.
            Outputs["Value"].SetValue(v);
            SetAllOutputsReady();
        }
    }
}
