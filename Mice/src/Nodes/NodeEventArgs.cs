/*
 * Bundles a command, from an enum whose only value is Visualizer, with any number of parameters
 * that the constructor copies into a new list.
 */
using System.Collections.Generic;

namespace Mice.Nodes
{
    internal class NodeEventArgs
    {
        internal enum NodeEventCommand
        {
            Visualizer
        }

        public NodeEventCommand Command { get; set; }
        public List<object> Parameters { get; set; }

        public NodeEventArgs(NodeEventCommand command, params object[] parameters)
        {
            Parameters = new List<object>();
            Parameters.AddRange(parameters);
            Command = command;
        }
    }
}
