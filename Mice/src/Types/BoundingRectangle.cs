/*
 * Tracks a 2D axis-aligned rectangle grown point by point, mirroring the 3D box without
 * subdivision or equality. The bounds start inverted so the first ProcessPoint sets both min and
 * max, and PointCount gates the containment tests, which throw below two points. Every array and
 * Vector3 overload reads only the first two components, so a Vector3 is projected onto X and Y
 * with Z discarded.
 */
using Mice.LinearAlgebra;
using System.Collections.Generic;

namespace Mice.Types
{
    class BoundingRectangle
    {
        public double XMin { get; set; }
        public double YMin { get; set; }

        public double XMax { get; set; }
        public double YMax { get; set; }

        public int PointCount { get; set; }

        /// <summary>
        /// The inverted extremes mean that any real coordinate replaces both bounds on the first
        /// point.
        /// </summary>
        public BoundingRectangle()
        {
            XMin = double.MaxValue;
            YMin = double.MaxValue;

            XMax = double.MinValue;
            YMax = double.MinValue;

            PointCount = 0;
        }

        public bool IsInsideOrOnBorder(double[] point)
        {
            return IsInsideOrOnBorder(point[0], point[1]);
        }

        public bool IsInsideNotOnBorder(double[] point)
        {
            return IsInsideNotOnBorder(point[0], point[1]);
        }

        public bool IsInsideOrOnBorder(int[] point)
        {
            return IsInsideOrOnBorder(point[0], point[1]);
        }

        public bool IsInsideNotOnBorder(int[] point)
        {
            return IsInsideNotOnBorder(point[0], point[1]);
        }

        public bool IsInsideOrOnBorder(Vector3 point)
        {
            return IsInsideOrOnBorder(point[0], point[1]);
        }

        public bool IsInsideNotOnBorder(Vector3 point)
        {
            return IsInsideNotOnBorder(point[0], point[1]);
        }

        /// <summary>
        /// Uses strict comparisons: a point on an edge gives false. With a rectangle 0..4, y = 4
        /// fails here but passes IsInsideOrOnBorder.
        /// </summary>
        public bool IsInsideNotOnBorder(double x, double y)
        {
            if (PointCount < 2)
            {
                throw new System.Exception("Bounding rectangle not defined with 2 or more points.");
            }
            else
            {
                return x > XMin && x < XMax && y > YMin && y < YMax;
            }
        }

        public bool IsInsideOrOnBorder(double x, double y)
        {
            if (PointCount < 2)
            {
                throw new System.Exception("Bounding rectangle not defined with 2 or more points.");
            }
            else
            {
                return x >= XMin && x <= XMax && y >= YMin && y <= YMax;
            }
        }

        /// <summary>
        /// The independent min and max checks let the first point set both bounds on each axis.
        /// Every call increments the count, duplicates included.
        /// </summary>
        public void ProcessPoint(double x, double y)
        {
            if (x < XMin)
            {
                XMin = x;
            }
            if (x > XMax)
            {
                XMax = x;
            }
            if (y < YMin)
            {
                YMin = y;
            }
            if (y > YMax)
            {
                YMax = y;
            }
            PointCount++;
        }

        public void ProcessPoint(double[] point)
        {
            ProcessPoint(point[0], point[1]);
        }

        public void ProcessPoint(int[] point)
        {
            ProcessPoint(point[0], point[1]);
        }

        /// <summary>
        /// Only components 0 and 1 are used, so points differing only in Z extend the rectangle
        /// identically.
        /// </summary>
        public void ProcessPoint(Vector3 point)
        {
            ProcessPoint(point[0], point[1]);
        }

        public void ProcessPoints(List<Vector3> points)
        {
            foreach (Vector3 v in points)
            {
                ProcessPoint(v[0], v[1]);
            }
        }
    }
}
