/*
 * Plain data holders: an integer voxel index with a weight, and a position with a distance factor
 * that owns a list of such weighted index points.
 */
using System.Collections.Generic;

using Mice.LinearAlgebra;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// Test point at a given index
    /// </summary>
    class IndexTestPoint
    {
        public int XPos;
        public int YPos;
        public int ZPos;
        public double Weight;
    }

    class GammaIndexTestPoint
    {
        public Vector3 Position;
        public double DistanceFactor;
        public List<IndexTestPoint> Point;
    }
}
