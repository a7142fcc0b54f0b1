/*
 * Wraps a MiceProcess as a single node whose ports mirror the process's open NodeIORepeater nodes.
 * Assigning the process rebuilds all ports and invalidates the node. A repeater with only its Out
 * connected becomes an input, and one with only its In connected becomes an output. Each port is a
 * clone of the repeater's IO, renamed to the repeater's Description and reparented to this node.
 * Changing the backend invalidates the node but leaves its ports as they are.
 */
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Nodes.MachineLearning.DeepLearning.Layers;
using Mice.Nodes.MachineLearning.DeepLearning.Losses;
using Mice.Nodes.MachineLearning.DeepLearning.Trainers;
using Mice.Nodes.MachineLearning.DeepLearning.Layers.Pooling;
using Mice.Utility.MachineLearning;
using Mice.Nodes.MachineLearning.DeepLearning.Layers.Normalization;

namespace Mice.Nodes.MachineLearning
{
    class NodeMachineLearning : Node
    {
        private MiceProcess mlProcess;
        /// <summary>
        /// The setter runs UpdateIO before Invalidate(true), so the ports already match the new
        /// process when invalidation runs.
        /// </summary>
        [Browsable(false)]
        public MiceProcess MLrocess { get => mlProcess; set { mlProcess = value; UpdateIO(); Invalidate(true); } }
        private MLHelper.Backend mlbackend;
        [Browsable(true)]
        public MLHelper.Backend MLbackend { get => mlbackend; set { mlbackend = value; Invalidate(true);} }

        public NodeMachineLearning()
        {
            Name = "ML";
            NodeVersion = "0.5";
            AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.Premium);

            // Goes through the property, so UpdateIO runs once at construction.
            MLrocess = new MiceProcess();
        }

        private void UpdateIO()
        {
            // Every existing port is removed first, even when the new process is null, which
            // leaves the node with no ports.
            RemoveAllIO();
            if(mlProcess != null)
            {
                // Inputs
                Dictionary<string, NodeIO> inputs = GetProcessInputs(mlProcess);
                foreach (KeyValuePair<string, NodeIO> entry in inputs)
                {
                    // The clone gets the repeater's Description as its name and this node as its
                    // parent, so the repeater's own IO is not changed.
                    NodeIO io = entry.Value.Clone();
                    io.Name = entry.Key;
                    io.Parent = this;
                    Inputs.Add(entry.Key, io);
                }
                // Outputs
                Dictionary<string, NodeIO> outputs = GetProcessOutputs(mlProcess);
                foreach (KeyValuePair<string, NodeIO> entry in outputs)
                {
                    NodeIO io = entry.Value.Clone();
                    io.Name = entry.Key;
                    io.Parent = this;
                    Outputs.Add(entry.Key, io);
                }
            }
        }

        private Dictionary<string, NodeIO> GetProcessInputs(MiceProcess process)
        {
            Dictionary<string, NodeIO> inputs = new Dictionary<string, NodeIO>();
            if(process != null)
            {
                foreach (Node node in process.Nodes)
                {
                    // An exact type match, so subclasses of NodeIORepeater are not picked up.
                    if (node.GetType() == typeof(NodeIORepeater))
                    {
                        // Open on the inside only: Out feeds process nodes while In is
                        // unconnected. A repeater connected on both sides, or on neither, is
                        // skipped.
                        if (node.Inputs["In"].HasConnectedNodes() == false &&
                            node.Outputs["Out"].HasConnectedNodes() == true)
                        {
                            // With a repeated Description, the first matching repeater in
                            // process.Nodes order wins; the others are ignored.
                            if(!inputs.ContainsKey(node.Description))
                            {
                                inputs.Add(node.Description, node.Inputs["In"]);
                            }
                        }
                    }
                }
            }
            return inputs;
        }

        private Dictionary<string, NodeIO> GetProcessOutputs(MiceProcess process)
        {
            Dictionary<string, NodeIO> outputs = new Dictionary<string, NodeIO>();
            if (process != null)
            {
                foreach (Node node in process.Nodes)
                {
                    if (node.GetType() == typeof(NodeIORepeater))
                    {
                        // Mirror of the input rule: In is fed inside the process while Out is
                        // unconnected; the exposed port clones Out.
                        if (node.Inputs["In"].HasConnectedNodes() == true &&
                            node.Outputs["Out"].HasConnectedNodes() == false)
                        {
                            if(!outputs.ContainsKey(node.Description))
                            {
                                outputs.Add(node.Description, node.Outputs["Out"]);
                            }
                        }
                    }
                }
            }
            return outputs;
        }

        /// <summary>
        /// The evaluation method.
        /// </summary>
        public override void Evaluate()
        {
            SetAllOutputsReady();
        }
    }
}
