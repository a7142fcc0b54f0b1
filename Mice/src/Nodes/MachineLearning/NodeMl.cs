using System;
using System.Collections.Generic;
using System.ComponentModel;

using Mice.Types;
using Mice.Utility.MachineLearning;
using Mice.Utility.Nodes;
using System.Linq;

namespace Mice.Nodes.MachineLearning
{
    /// <summary>
    /// Base for nodes that emit Python source; each instance gets a variable name used in the
    /// generated code.
    /// </summary>
    abstract class NodeML : Node
    {
        public enum MachineLearningType
        {
            Input,
            Layer,
            Loss,
            Trainer
        }
        /// <summary>
        /// Machine learning type of the current node.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(true)]
        public MachineLearningType MLNodeType { get; set; }

        /// <summary>
        /// Number of outputs created by this node.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        protected int NodeOutputCounter = 0;

        public MLHelper.Backend backend;


        public NodeML() : this(MLHelper.Backend.Keras) { }
        public NodeML(MLHelper.Backend backend)
        {
            this.backend = backend;
            // Every construction takes the next global counter value, so instances get distinct
            // names within a session, e.g. node_0, node_1.
            AssignID(GlobalNodeCounter++);
        }

        /// <summary>
        /// Variable name of the current node.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        public string NodeVariableName = "";
        /// <summary>
        /// Prefix for all nodes derived from this.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        protected string NodeNamePrefix = "node_";
        /// <summary>
        /// Name prefix for all output variables created by this node.
        /// </summary>
        [Browsable(false)]
        [ReadOnly(false)]
        protected string OutputNamePrefix = "out_";

        /// <summary>
        /// Global counter for all nodes derived from NodeML.
        /// </summary>
        protected static int GlobalNodeCounter;

        /// <summary>
        /// Assign an (preferably unique) ID to this Node.
        /// </summary>
        public void AssignID(int id)
        {
            // Uses the prefix current at call time; subclasses change NodeNamePrefix after this
            // base constructor ran, so the stored name keeps "node_".
            NodeVariableName = NodeNamePrefix + id.ToString();
        }

        /// <summary>
        /// Returns the variable name of the named output.
        /// </summary>
        public string GetOutputVarName(string name)
        {
            return GetOutputVarName(Outputs[name]);
        }
        /// <summary>
        /// Returns the variable name of the given output.
        /// </summary>
        public string GetOutputVarName(NodeIO io)
        {
            // The suffix is the output's position in Outputs, e.g. the second output of node_3 is
            // "node_3_out_1"; reordering outputs renames the variables.
            for (int i = 0; i < Outputs.Values.Count; i++)
            {
                if (Outputs.Values.ElementAt(i) == io)
                {
                    return NodeVariableName + "_" + OutputNamePrefix + i.ToString();
                }
            }
            // Thrown when the given IO does not belong to this node.
            throw new Exception("Unknown IO variable name");
        }
        /// <summary>
        /// Returns variable names of all outputs.
        /// </summary>
        public List<string> GetOutputVarNames()
        {
            List<string> names = new List<string>();
            for(int i = 0; i < Outputs.Values.Count; i++)
            {
                names.Add(NodeVariableName + "_" + OutputNamePrefix + i.ToString());
            }
            return names;
        }
        public string GetNamePrefix()
        {
            return NodeNamePrefix;
        }

        /// <summary>
        /// Generates the import commands.
        /// </summary>
        public virtual List<string> GenerateImport()
        {
            return new List<string>();
        }

        /// <summary>
        /// Generates the construction source.
        /// </summary>
        public virtual List<string> GenerateConstruction()
        {
            return new List<string>();
        }

        /// <summary>
        /// Generates the parameter connection.
        /// </summary>
        public virtual List<string> GenerateConnection()
        {
            return new List<string>();
        }

        /// <summary>
        /// Returns the connected source names per input.
        /// </summary>
        public Dictionary<string, List<string>> GetConnectedNames()
        {
            Dictionary<string, List<string>> source_names = new Dictionary<string, List<string>>();

            // Each input gets a list even when nothing is connected, so callers can index by input
            // name but must check for emptiness.
            foreach (NodeIO input_io in Inputs.Values)
            {
                source_names.Add(input_io.Name, new List<string>());
                foreach (NodeIO connected_io in input_io.ConnectedNodes)
                {
                    // Assumes every connected source is a NodeML; any other node type fails this
                    // cast.
                    NodeML connected_node = (NodeML)connected_io.Parent;
                    source_names[input_io.Name].Add(connected_node.GetOutputVarName(connected_io));
                }
            }

            return source_names;
        }

        public string GetDataFormatString()
        {
            if(backend == MLHelper.Backend.Keras)
            {
                // Keras is the only backend handled; all others throw.
                return "'channels_last'";
            }
            throw new Exception("Unknown backend.");
        }

        public string GetActivationString(MLHelper.Activation activation)
        {
            if (backend == MLHelper.Backend.Keras)
            {
                switch (activation)
                {
                    case MLHelper.Activation.Linear:
                        // Linear maps to Python None, which Keras treats as no activation.
                        return "None";
                    case MLHelper.Activation.ReLU:
                        return "'relu'";
                    case MLHelper.Activation.Sigmoid:
                        return "'sigmoid'";
                    case MLHelper.Activation.Tanh:
                        return "'tanh'";
                    default:
                        throw new Exception("Unknown activation function.");
                }
            }
            throw new Exception("Unknown backend.");
        }

        public string GetPaddingString(MLHelper.Padding padding)
        {
            switch (padding)
            {
                case MLHelper.Padding.Valid:
                    return "'valid'";
                case MLHelper.Padding.Same:
                    return "'same'";
            }
            throw new Exception("Unknown padding.");
        }
    }
}
