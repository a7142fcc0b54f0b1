/*
 * Tracks an axis-aligned 3D box, either grown point by point or set from explicit corners, and
 * splits it into integer-aligned child boxes. The default constructor starts with inverted
 * extremes, so the first ProcessPoint sets both bounds on every axis. PointCount counts processed
 * points, and the containment tests throw until it reaches two. SubdivideInt halves every axis
 * whose extent reaches minSize and returns 8, 4, 2 or 0 children. Equality and the == operator
 * compare only the six bounds.
 */
using Mice.LinearAlgebra;
using System.Collections.Generic;

namespace Mice.Types
{
    class BoundingBox
    {
        public double XMin { get; set; }
        public double YMin { get; set; }
        public double ZMin { get; set; }

        public double XMax { get; set; }
        public double YMax { get; set; }
        public double ZMax { get; set; }

        /// <summary>
        /// Counts every ProcessPoint call, duplicates included, so two identical points pass the
        /// two-point check even though the box has zero size.
        /// </summary>
        public int PointCount { get; set; }

        /// <summary>
        /// On a fresh default box this is double.MinValue - double.MaxValue, which overflows to
        /// negative infinity. The same holds for Height and Depth.
        /// </summary>
        public double Width { get { return XMax - XMin; } }
        public double Height { get { return YMax - YMin; } }
        public double Depth { get { return ZMax - ZMin; } }

        /// <summary>
        /// On a fresh default box the sum is MaxValue + MinValue = 0, so the center is the origin
        /// rather than undefined.
        /// </summary>
        public Vector3 Center { get { return new Vector3((XMax + XMin) / 2.0, (YMax + YMin) / 2.0, (ZMax + ZMin) / 2.0); } }

        public BoundingBox()
        {
            // Mins start at the largest double and maxes at the smallest, so any real coordinate
            // replaces both bounds on the first ProcessPoint.
            XMin = double.MaxValue;
            YMin = double.MaxValue;
            ZMin = double.MaxValue;

            XMax = double.MinValue;
            YMax = double.MinValue;
            ZMax = double.MinValue;

            PointCount = 0;
        }

        public BoundingBox(
            double xMin, double yMin, double zMin,
            double xMax, double yMax, double zMax)
        {
            XMin = xMin;
            YMin = yMin;
            ZMin = zMin;

            XMax = xMax;
            YMax = yMax;
            ZMax = zMax;

            // A box built from explicit corners has a count of zero, so IsInside* throws on it
            // until points are processed.
            PointCount = 0;
        }

        /// <summary>
        /// Matches only when the type is exactly BoundingBox, so subclasses never compare equal.
        /// PointCount is ignored.
        /// </summary>
        public override bool Equals(object o)
        {
            if (o.GetType() == typeof(BoundingBox))
            {
                BoundingBox bb = o as BoundingBox;
                return bb.XMax == XMax && bb.YMax == YMax && bb.ZMax == ZMax && bb.XMin == XMin && bb.YMin == YMin && bb.ZMin == ZMin;
            }
            return false;
        }

        /// <summary>
        /// Compares the six bounds with exact double equality and ignores PointCount; both operands
        /// are dereferenced.
        /// </summary>
        public static bool operator ==(BoundingBox a, BoundingBox b)
        {
            return a.XMax == b.XMax && a.YMax == b.YMax && a.ZMax == b.ZMax && a.XMin == b.XMin && a.YMin == b.YMin && a.ZMin == b.ZMin;
        }

        public static bool operator !=(BoundingBox a, BoundingBox b)
        {
            return !(a == b);
        }

        /// <summary>
        /// Each axis is split when its extent is at least minSize. Example: 0..10 on every axis
        /// with minSize 4 gives mid 5 and halves [0,5] and [6,10], making eight octants. The +1
        /// leaves no shared face, which suits integer cell indices.
        /// </summary>
        public List<BoundingBox> SubdivideInt(int minSize)
        {
            List<BoundingBox> subdivisions = new List<BoundingBox>();

            bool widthValid = XMax - XMin >= minSize;
            bool heightValid = YMax - YMin >= minSize;
            bool depthValid = ZMax - ZMin >= minSize;

            if (widthValid && heightValid && depthValid)
            {
                // The casts truncate the minimum and the floored half-extent toward zero before
                // adding. With XMin 2.7 and XMax 9, midX = 2 + 3 = 5.
                int midX = (int)XMin + (int)System.Math.Floor((XMax - XMin)/2.0);
                int midY = (int)YMin + (int)System.Math.Floor((YMax - YMin)/2.0);
                int midZ = (int)ZMin + (int)System.Math.Floor((ZMax - ZMin)/2.0);

                // All three axes qualify: each child takes the low or high half on each axis,
                // which gives the eight combinations.
                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, midX, midY, midZ));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, ZMin, XMax, midY, midZ));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, ZMin, midX, YMax, midZ));
                subdivisions.Add(new BoundingBox(XMin, YMin, midZ + 1, midX, midY, ZMax));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, midZ + 1, midX, YMax, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, midZ + 1, XMax, midY, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, midY + 1, ZMin, XMax, YMax, midZ));
                subdivisions.Add(new BoundingBox(midX + 1, midY + 1, midZ + 1, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (widthValid && heightValid && !depthValid)
            {
                // The depth is below minSize, so Z keeps its full range and only X and Y are
                // halved, giving four children.
                int midX = (int)XMin + (int)System.Math.Floor((XMax - XMin) / 2.0);
                int midY = (int)YMin + (int)System.Math.Floor((YMax - YMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, midX, midY, ZMax));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, ZMin, midX, YMax, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, ZMin, XMax, midY, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, midY + 1, ZMin, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (widthValid && !heightValid && depthValid)
            {
                int midX = (int)XMin + (int)System.Math.Floor((XMax - XMin) / 2.0);
                int midZ = (int)ZMin + (int)System.Math.Floor((ZMax - ZMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, midX, YMax, midZ));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, ZMin, XMax, YMax, midZ));
                subdivisions.Add(new BoundingBox(XMin, YMin, midZ + 1, midX, YMax, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, midZ + 1, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (!widthValid && heightValid && depthValid)
            {
                int midY = (int)YMin + (int)System.Math.Floor((YMax - YMin) / 2.0);
                int midZ = (int)ZMin + (int)System.Math.Floor((ZMax - ZMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, XMax, midY, midZ));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, ZMin, XMax, YMax, midZ));
                subdivisions.Add(new BoundingBox(XMin, YMin, midZ + 1, XMax, midY, ZMax));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, midZ + 1, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (!widthValid && !heightValid && depthValid)
            {
                // Only the Z extent reaches minSize, so the box is cut once into [ZMin, midZ] and
                // [midZ+1, ZMax].
                int midZ = (int)ZMin + (int)System.Math.Floor((ZMax - ZMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, XMax, YMax, midZ));
                subdivisions.Add(new BoundingBox(XMin, YMin, midZ + 1, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (!widthValid && heightValid && !depthValid)
            {
                int midY = (int)YMin + (int)System.Math.Floor((YMax - YMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, XMax, midY, ZMax));
                subdivisions.Add(new BoundingBox(XMin, midY + 1, ZMin, XMax, YMax, ZMax));

                return subdivisions;
            }
            else if (widthValid && !heightValid && !depthValid)
            {
                int midX = (int)XMin + (int)System.Math.Floor((XMax - XMin) / 2.0);

                subdivisions.Add(new BoundingBox(XMin, YMin, ZMin, midX, YMax, ZMax));
                subdivisions.Add(new BoundingBox(midX + 1, YMin, ZMin, XMax, YMax, ZMax));

                return subdivisions;
            }

            // Reached only when no axis reaches minSize; the caller gets an empty list, not the
            // box itself.
            return subdivisions;
        }

        /// <summary>
        /// Unlike the corner constructor, this copies PointCount as well, so a clone of a grown box
        /// stays usable for containment tests.
        /// </summary>
        public BoundingBox Clone()
        {
            return new BoundingBox() {
                XMin = this.XMin, YMin = this.YMin, ZMin = this.ZMin,
                XMax = this.XMax, YMax = this.YMax, ZMax = this.ZMax,
                PointCount = this.PointCount
            };
        }

        /// <summary>
        /// Reads the first three elements; any further elements are ignored, and a shorter array
        /// throws an index error.
        /// </summary>
        public bool IsInsideOrOnBorder(double[] point)
        {
            return IsInsideOrOnBorder(point[0], point[1], point[2]);
        }

        public bool IsInsideNotOnBorder(double[] point)
        {
            return IsInsideNotOnBorder(point[0], point[1], point[2]);
        }

        public bool IsInsideOrOnBorder(int[] point)
        {
            return IsInsideOrOnBorder(point[0], point[1], point[2]);
        }

        public bool IsInsideNotOnBorder(int[] point)
        {
            return IsInsideNotOnBorder(point[0], point[1], point[2]);
        }

        public bool IsInsideOrOnBorder(Vector3 point)
        {
            return IsInsideOrOnBorder(point[0], point[1], point[2]);
        }

        public bool IsInsideNotOnBorder(Vector3 point)
        {
            return IsInsideNotOnBorder(point[0], point[1], point[2]);
        }

        /// <summary>
        /// Uses strict comparisons, so points on a face are outside. With a box 0..10, x = 10 gives
        /// false here but true in IsInsideOrOnBorder.
        /// </summary>
        public bool IsInsideNotOnBorder(double x, double y, double z)
        {
            // Guards against a box that is still inverted or has collapsed to a single point.
            if (PointCount < 2)
            {
                throw new System.Exception("Bounding box not defined with 2 or more points.");
            }
            else
            {
                return x > XMin && x < XMax && y > YMin && y < YMax && z > ZMin && z < ZMax;
            }
        }

        public bool IsInsideOrOnBorder(double x, double y, double z)
        {
            if (PointCount < 2)
            {
                throw new System.Exception("Bounding box not defined with 2 or more points.");
            }
            else
            {
                return x >= XMin && x <= XMax && y >= YMin && y <= YMax && z >= ZMin && z <= ZMax;
            }
        }

        /// <summary>
        /// The min and max checks are independent ifs, not else-if, because on the inverted start
        /// the first point must lower the min and raise the max at once.
        /// </summary>
        public void ProcessPoint(double x, double y, double z)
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
            if (z < ZMin)
            {
                ZMin = z;
            }
            if (z > ZMax)
            {
                ZMax = z;
            }
            PointCount++;
        }

        public void ProcessPoint(double[] point)
        {
            ProcessPoint(point[0], point[1], point[2]);
        }

        public void ProcessPoint(int[] point)
        {
            ProcessPoint(point[0], point[1], point[2]);
        }

        public void ProcessPoint(Vector3 point)
        {
            ProcessPoint(point[0], point[1], point[2]);
        }

        /// <summary>
        /// Each vector is counted separately, so PointCount grows by the list length.
        /// </summary>
        public void ProcessPoints(List<Vector3> points)
        {
            foreach (Vector3 v in points)
            {
                ProcessPoint(v[0], v[1], v[2]);
            }
        }
    }
}
