/*
 * Runs a plugin as a graph node whose inputs, outputs, settings and display text all come from a
 * PluginDefinition. Setup(XmlNode) restores a stored node: it finds the PluginID setting and looks
 * that ID up in PluginManager.PluginLibrary. If found, it rebuilds the node through
 * Setup(PluginDefinition); otherwise it renames the node. It then applies every stored name/value
 * pair. Evaluate hands the node to PluginProcessor.RunPlugin and then marks all outputs ready.
 */
using Mice.Utility.Plugin;
using Rennovia.Licensing;
using LicenseManager = Rennovia.Licensing.LicenseManager;
using System;
using System.ComponentModel;
using System.Xml;

namespace Mice.Nodes
{
    /// <summary>
    /// This nodes executes a plugin
    /// </summary>
    class NodePlugin : Node
    {
        /// <summary>
        /// Class constructor
        /// </summary>
        public NodePlugin()
        {
            this.Name = "Plugin";
            this.NodeVersion = "0.5";
            this.AddLicenseFeature(LicenseManager.LicenseFeature.Plugin);

            // The PluginID hidden setting links the node to its definition and is written again by
            // Setup(PluginDefinition).
            this.AllowParameterInputs = false;

            this.AddHiddenSetting("PluginID", "");
            this.AddHiddenSetting("Debug", false);

            this.AllowInMenu = false;
            this.HasCustomTooltip = true;

            this.NodeType = NodeTypes.Plugin;
        }

        /// <summary>
        /// Executes this node.
        /// </summary>
        public override void Evaluate()
        {
            PluginProcessor.RunPlugin(this);
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Setup plugin
        /// </summary>
        /// <param name="node">Stored node with its settings</param>
        public void Setup(XmlNode node)
        {
            // Each stored setting is an element with an N (name) attribute and a V (value)
            // attribute.
            foreach (XmlNode childNode in node["Settings"])
            {
                // Settings are applied in document order, so any that appear before PluginID are
                // stored before the definition has been loaded.
                if (childNode.Attributes["N"].Value == "PluginID")
                {
                    string guid = childNode.Attributes["V"].Value;
                    if (PluginManager.PluginLibrary.ContainsKey(guid))
                    {
                        this.Setup(PluginManager.PluginLibrary[guid]);
                    }
                    else
                    {
                        // An unknown ID leaves the node without plugin inputs or outputs, but the
                        // loop still stores every setting, including the ID.
                        this.Name = "Missing Plugin " + guid;
                    }
                }
                // Runs for every entry, so a stored value replaces the default that the definition
                // setup gave the same setting.
                this.Settings.SetFromString(childNode.Attributes["N"].Value, childNode.Attributes["V"].Value);
            }
        }

        /// <summary>
        /// Setup plugin
        /// </summary>
        /// <param name="definition">Plugin definition</param>
        public void Setup(PluginDefinition definition)
        {
            // Existing inputs and outputs are removed first, because the loops below only add.
            RemoveAllIO();

            this.Name = definition.Name;
            this.Description = definition.Description;
            this.CustomTooltip = definition.ToolTip;
            this.ToolTip = definition.ToolTip;
            this.FillColor = definition.BackgroundColor;
            this.Settings["PluginID"] = definition.ID.ToString();

            this.NodeVersion = definition.Version;
            foreach (PluginInputSetting input in definition.Inputs)
            {
                this.AddInput(PluginHelper.GetIO(input));
            }
            foreach (PluginOutputSetting output in definition.Outputs)
            {
                this.AddOutput(PluginHelper.GetIO(output));
            }
            foreach (PluginParameterSetting setting in definition.Settings)
            {
                // Each plugin parameter becomes a node setting, starting at the definition's
                // default value.
                this.Settings.AddSetting(setting.Name, setting.GetDefaultValue(), setting.Name, setting.Category, setting.Description, true, false, PluginHelper.GetType(setting));
            }
            foreach (PluginAuthorSetting autor in definition.Authors)
            {
                this.Authors.Add(autor.Author);
            }
            foreach (PluginReferenceSetting reference in definition.References)
            {
                this.References.Add(reference.Reference);
            }
            this.HasCustomTooltip = true;
        }
    }
}
