/*
 * Describes the Image4DVector3 node connection type with a fixed colour and the name Vector Image.
 */
using System.Drawing;
using Mice.Nodes;

namespace Mice.Types
{
    class Image4DVector3IODescriptior : NodeIOColorDescriptor
    {
        public Image4DVector3IODescriptior()
        {
            IOColor = System.Drawing.Color.FromArgb(56, 160, 221);
            IOType = typeof(Image4DVector3);
            Name = "Vector Image";
        }
    }
}
