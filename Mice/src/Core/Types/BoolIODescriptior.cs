/*
 * Descriptor that sets the bool type, a fixed RGB color and the name "Bit" on its base class.
 */
using System.Drawing;
namespace Mice.Core.Types
{
    class BoolIODescriptior:Nodes.NodeIOColorDescriptor
    {
        public BoolIODescriptior():base()
        {
            IOColor=Color.FromArgb(131, 103, 164);
            IOType = typeof(bool);
            Name = "Bit";
        }
    }
}
