/*
 * Describes node connections typed to TransformixParameter, drawn medium purple and named
 * "Transformix Parameter".
 */
using Mice.Nodes;

namespace Mice.Types
{
    class TransformixParameterIODescriptior : NodeIOColorDescriptor
    {
        public TransformixParameterIODescriptior():base()
        {
            IOColor = System.Drawing.Color.MediumPurple;
            IOType = typeof(TransformixParameter);
            Name = "Transformix Parameter";
        }

    }
}
