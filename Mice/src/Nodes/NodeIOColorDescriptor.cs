/*
 * Abstract pairing of a connector value type with its display color and name.
 */
using System;
using System.Drawing;

namespace Mice.Nodes
{
    abstract class NodeIOColorDescriptor
    {
        public Type IOType { get; set; }

        public Color IOColor { get; set; }

        public string Name { get; set; }
    }
}
