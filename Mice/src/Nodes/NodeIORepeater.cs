using Mice.Types;
using System;
using System.Linq;

namespace Mice.Nodes
{
    /// <summary>
    /// Copies the value connected to its input to its output.
    /// </summary>
    internal class NodeIORepeater : Node
    {
        // Variables
        private string description;
        /// <summary>
        /// Backs the Sim property.
        /// </summary>
        private bool sim = false;
        private bool setNewName;
        System.Type ioType;

        /// <summary>
        /// Get/Set the variable. 
        /// </summary>
        [System.ComponentModel.DisplayName("Description")]
        [System.ComponentModel.Category("Repeater")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The title of the repeater, if you are using this as an input for a group set this value to a short description of the type of input that is expected.")]
        public string Desc
        {
            get { return this.description; }
            set
            {
                // Trim throws on a null value; both the local field and the node's Description are
                // set to the trimmed text.
                this.description = value.Trim();
                this.Description = value.Trim();
                this.Redraw();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Get/Set the variable. 
        /// </summary>
        [System.ComponentModel.DisplayName("Sparse Connections")]
        [System.ComponentModel.Category("Repeater")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("")]
        public bool Sim
        {
            get { return this.sim; }
            set
            {
                this.sim = value;
                this.Redraw();
                this.Invalidate();
            }
        }

        /// <summary>
        /// Get/Set the variable. 
        /// </summary>
        [System.ComponentModel.DisplayName("Set New Image/Data Name")]
        [System.ComponentModel.Category("Change Image/Data Name")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Should the image/data get a new name, only applies to Image4D and DataCollection.")]
        public bool SetNewName
        {
            get
            {
                return this.setNewName;
            }
            set
            {
                this.setNewName = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// Get/Set type variable
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public System.Type IOType
        {
            get
            {
                return this.ioType;
            }
            set
            {
                // Setting the type adds the inputs and outputs; the input takes one to
                // int.MaxValue connections and the output exactly one.
                this.AddInput(new NodeIO("In", value, this, 1, int.MaxValue, true));
                this.AddOutput(new NodeIO("Out", value, this, 1, 1, false));
                this.ioType = value;
                this.Redraw();
            }
        }

        /// <summary>
        /// Creates a new node repeater. When deserializing, 
        /// UNTYPED node. The repeater input set type after loaded 
        /// from XML file. Default settings for a new node are as follows:
        /// No additional inputs.
        /// </summary>
        public NodeIORepeater()
            : base()
        {
            // Set name of the node, this is what will be displayed in the workspace and the menues.
            this.Name = "Repeater";
            // Set node version for serialization
            this.NodeVersion = "0.1";
            // Don't show in main MICE menu since it cannot be loaded in that way.
            this.AllowInMenu = false;
            // Set tool tip
            this.ToolTip = "Copies what is connected to the input to the ouput. If multiple inputs are connected the repeater will execute when one input is ready and copy that value to the output.";
            // Set node type to repeater.
            this.NodeType = Node.NodeTypes.Repeater;
            //set the default values.
            this.Description = "";
            // Setting Desc also redraws and invalidates the node.
            this.Desc = "";
        }

        /// <summary>
        /// Creates a new node repeater ready to use. Default settings for a new node are as follows:
        /// No additional inputs.
        /// </summary>
        public NodeIORepeater(System.Type type)
            : base()
        {
            // Set name of the node, this is what will be displayed in the workspace and the menues.
            this.Name = "Repeater";
            // Set node version for serialization
            this.NodeVersion = "0.1";
            // Set tool tip
            this.ToolTip = "Copies what is connected to the input to the ouput.";
            // Set node type to repeater.
            this.NodeType = Node.NodeTypes.Repeater;
            //set the default values.
            this.Description = "";
            this.Desc = "";
            //Add Ins and outs
            this.IOType = type;
        }

        /// <summary>
        /// Carry out the evaluation procedure specified by this node
        /// </summary>
        public override void Evaluate()
        {
            // Check all connected nodes for ready output.
            NodeIO output = null;
            // With several connections, the first one that is ready supplies the value and the
            // rest are ignored.
            foreach (NodeIO input in this.Inputs["In"].ConnectedNodes)
            {
                if (input.IsReady)
                {
                    output = input;
                    break;
                }
            }

            // you shouldn't be able to run this without valid input...
            if (output == null) { throw new Exception("Error!"); }
            // The abort check comes after the readiness check, so a missing input still throws
            // even while aborting.
            if (this.Aborting) { return; }

            // Get data from connected output and return it to the repeater output.
            if (this.setNewName && this.IOType.BaseType == typeof(Image4D))
            {
                if(this.IOType == typeof(Image4DFloat))
                {
                    Outputs["Out"].SetValue(output.GetValue<Image4DFloat>().Clone(Description));
                }
                else if (this.IOType == typeof(Image4DBool))
                {
                    Outputs["Out"].SetValue(output.GetValue<Image4DBool>().Clone(Description));
                }
                else if (this.IOType == typeof(Image4DComplex))
                {
                    Outputs["Out"].SetValue(output.GetValue<Image4DComplex>().Clone(Description));
                }
                else if (this.IOType == typeof(Image4DVector3))
                {
                    Outputs["Out"].SetValue(output.GetValue<Image4DVector3>().Clone(Description));
                }
                else
                {
                    throw new Exception("Name exception, unknown image type.");
                }
                
            }
            else if (this.setNewName && this.IOType == typeof(DataCollection))
            {
                Outputs["Out"].SetValue(output.GetValue<DataCollection>().Clone(Description));
            }
            else
            {
                // Without renaming, the raw value is passed through as it is.
                Outputs["Out"].SetValue(NodeIO.GetRawValue(output));
            }
            SetAllOutputsReady();
        }
    }
}
