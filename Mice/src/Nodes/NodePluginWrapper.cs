/*
 * Abstract base for nodes whose plugin definition is supplied as an XML string. Setup parses the
 * XML into a PluginDefinition and builds an inner NodePlugin from it. The wrapper then takes the
 * inner node's inputs, outputs, settings and display properties, points each input and output's
 * Parent at itself, and re-invalidates itself whenever the inner node is invalidated. Evaluate
 * runs the inner plugin through PluginProcessor with the wrapper passed along, then copies the
 * status and error state back.
 */
using Mice.Utility.Plugin;
using Rennovia.Licensing;
using System;
using System.Collections.Concurrent;
using System.Xml;

namespace Mice.Nodes
{
    abstract class NodePluginWrapper : Node
    {
        /// <summary>
        /// Stays null until Setup runs, so Setup must be called before Evaluate, which reads
        /// plugin.Status after the run.
        /// </summary>
        private NodePlugin plugin = null;
        private PluginDefinition definition;

        public NodePluginWrapper()
        {
            this.AddLicenseFeature(LicenseManager.LicenseFeature.Plugin);
        }

        public override void Evaluate()
        {
            PluginProcessor.RunPlugin(plugin,definition,true,this);
            Status = plugin.Status;
            this.RunErrorMessage = plugin.RunErrorMessage;
            this.HasRuntimeMessage = plugin.HasRuntimeMessage;
            this.SetAllOutputsReady();
        }

        public void Setup(string xml)
        {
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(xml);
            definition = PluginDefinition.LoadXML(doc);
            plugin = new NodePlugin();
            plugin.Setup(definition);
            this.Inputs = plugin.Inputs;
            this.Outputs = plugin.Outputs;
            this.Settings = plugin.Settings;
            this.Name = plugin.Name;
            this.Description = plugin.Description;
            this.CustomTooltip = plugin.ToolTip;
            this.ToolTip = plugin.ToolTip;
            this.FillColor = plugin.FillColor;
            this.Status = plugin.Status;
            this.NodeVersion = plugin.NodeVersion;
            // NodePlugin.Setup created these inputs and outputs, so their Parent is reset here to
            // the wrapper.
            foreach (NodeIO io in this.Inputs.Values)
            {
                io.Parent = this;
            }
            foreach (NodeIO io in this.Outputs.Values)
            {
                io.Parent = this;
            }
            this.HasCustomTooltip = true;
            // Each call to Setup builds a new inner node and subscribes to that node's Invalidated
            // event.
            plugin.Invalidated += Plugin_Invalidated;

        }

        private void Plugin_Invalidated(object sender, EventArgs e)
        {
            this.Invalidate(false);
        }
    }
}
