/*
 * Descriptor that sets the double type, a fixed RGB color and the name "Number" on its base class.
 */
using System.Drawing;

namespace Mice.Core.Types
{
    class DoubleIODescriptior : Nodes.NodeIOColorDescriptor
    {
        public DoubleIODescriptior() : base()
        {
            IOColor = Color.FromArgb(79, 129, 189);
            IOType = typeof(double);
            Name = "Number";
        }
    }
}
