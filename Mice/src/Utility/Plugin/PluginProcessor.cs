using Mice.Nodes;
using Mice.Utility.Matlab;
using Mice.Utility.Python;
using System;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// Runs a plugin node with the processor of its language.
    /// </summary>
    static class PluginProcessor
    {
        /// <summary>
        /// Runs a plugin node with the library definition named by its PluginID setting.
        /// </summary>
        public static void RunPlugin(NodePlugin node)
        {
            string id = node.GetSetting<string>("PluginID");
            if (!PluginManager.PluginLibrary.ContainsKey(id))
                throw new Exception("Could not find a plugin with id: " + id);
            RunPlugin(node, PluginManager.PluginLibrary[id], false, null);
        }

        /// <summary>
        /// Runs the node with the given definition. A wrapper node that shares the node's ports
        /// is passed so that aborting it stops the run; forceInternalInterpreter makes Python
        /// plugins use the bundled interpreter even when an external one is set.
        /// </summary>
        public static void RunPlugin(NodePlugin node, PluginDefinition definition, bool forceInternalInterpreter, NodePluginWrapper wrapper)
        {
            switch (definition.Language)
            {
                case PluginDefinition.PluginType.Python:
                    PythonProcessor.RunPlugin(wrapper, node, definition, forceInternalInterpreter);
                    break;
                case PluginDefinition.PluginType.Matlab:
                    MatlabProcessor.RunPlugin(node, definition);
                    break;
            }
        }
    }
}
