/*
 * Registers DataElement as a node IO type, shown under the name "Data Element" in dark goldenrod;
 * all three values are set on base-class properties in the constructor.
 */
using Mice.Core.Types;
using Mice.Nodes;
using System.Drawing;

namespace Mice.Core.Types
{
    internal class DataCollectionIODescriptior : NodeIOColorDescriptor
    {
        public DataCollectionIODescriptior() : base()
        {
            IOColor = Color.DarkGoldenrod;
            IOType = typeof(DataElement);
            Name = "Data Element";
        }
    }
}
