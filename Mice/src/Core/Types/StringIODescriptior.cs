/*
 * Descriptor that sets the string type, a fixed RGB color and the name "Text" on its base class.
 */
using System.Drawing;

namespace Mice.Core.Types
{
    class StringIODescriptior : Nodes.NodeIOColorDescriptor
    {
        public StringIODescriptior() : base()
        {
            IOColor = Color.FromArgb(37, 105, 122);
            IOType = typeof(string);
            Name = "Text";
        }
    }
}
