using System;

namespace Mice.Utility.Plugin
{
    /// <summary>
    /// One entry of a plugin definition (input, output, setting, reference or author), as the
    /// plugin designer lists and edits it.
    /// </summary>
    abstract class PluginSetting : ICloneable
    {
        /// <summary>
        /// Text shown for the entry in the designer's list.
        /// </summary>
        public abstract string GetListName();

        public abstract object Clone();

        /// <summary>
        /// Name of the script variable, or null for entries that are not variables.
        /// </summary>
        public abstract string GetVariableName();

        /// <summary>
        /// Name shown on the node, or null for entries that are not variables.
        /// </summary>
        public abstract string GetName();
    }
}
