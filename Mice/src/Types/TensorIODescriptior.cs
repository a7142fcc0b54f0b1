/*
 * Describes node connections that carry a Tensor, drawn green and named "Tensor". Tensor itself
 * has nothing but an empty constructor.
 */
using Mice.Nodes;

namespace Mice.Types
{
    internal class TensorIODescriptior : NodeIOColorDescriptor
    {
        public TensorIODescriptior():base()
        {
            IOColor = System.Drawing.Color.Green;
            IOType = typeof(Tensor);
            Name = "Tensor";
        }

    }

    class Tensor
    {
        public Tensor()
        {

        }
    }
}
