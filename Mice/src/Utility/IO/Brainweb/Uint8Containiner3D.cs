/*
 * Flat byte volume with x varying fastest, then y, then z. It is used to hold one phantom tissue's
 * voxel bytes. Voxels can be read either by linear index or by coordinates.
 */
using System;

namespace Mice.Utility.IO.Brainweb
{
    class Uint8Containiner3D
    {
        private byte[] Array { get; set; }
        public int SizeX { get; private set; }
        public int SizeY { get; private set; }
        public int SizeZ { get; private set; }
        public int SizeXY { get; private set; }
        public int Count { get; private set; }

        public byte this[int index]
        {
            get { return Array[index]; }
            set { Array[index] = value; }
        }
        public byte this[int x, int y, int z]
        {
            // Index is x + y*SizeX + z*SizeXY. Coordinates are not checked one by one, so an x
            // beyond SizeX silently lands in the next row; only the flat index is bounds-checked
            // by the array.
            get { return Array[x + y * SizeX + z * SizeXY]; }
            set { Array[x + y * SizeX + z * SizeXY] = value; }
        }

        public Uint8Containiner3D(int SizeX, int SizeY, int SizeZ)
        {
            this.SizeX = SizeX;
            this.SizeY = SizeY;
            this.SizeZ = SizeZ;
            this.SizeXY = SizeX * SizeY;
            // SizeXY and Count are fixed at construction so the indexers avoid repeating the
            // multiplication.
            this.Count = SizeX * SizeY * SizeZ;
            this.Array = new byte[SizeX * SizeY * SizeZ];
        }
    }
}
