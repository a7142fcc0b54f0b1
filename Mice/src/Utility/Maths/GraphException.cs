/*
 * Thrown by DirectedGraph for unknown vertices and failed topological orders; standard exception
 * constructors.
 */
using System;

namespace Mice.Utility.Maths
{
    public class GraphException : Exception
    {
        public GraphException() { }
        public GraphException(string message) : base(message) { }
        public GraphException(string message, Exception inner) : base(message, inner) { }
    }
}
