/*
 * Describes node connections that carry a TrainingLink, drawn light gray and named "Training
 * Link". TrainingLink has only an empty constructor.
 */
using Mice.Nodes;

namespace Mice.Types
{
    internal class TrainingLinkIODescriptior : NodeIOColorDescriptor
    {
        public TrainingLinkIODescriptior():base()
        {
            IOColor = System.Drawing.Color.LightGray;
            IOType = typeof(TrainingLink);
            Name = "Training Link";
        }

    }
    internal class TrainingLink
    {
        public TrainingLink()
        {

        }
    }
}
