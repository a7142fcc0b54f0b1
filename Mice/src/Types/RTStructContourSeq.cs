/*
 * Groups a structure's planar polygon slices and treats them as a stack of slabs along one shared
 * normal. ReShapeNormals gives every polygon the normal of the polygon with the highest
 * NormalCalculationScore, then orders the polygons by their position along it. CalculateThickness
 * then gives each polygon a slab that reaches halfway to its neighbours, and CalculateVolume turns
 * that slab into area times thickness. IsPointInStruct uses the same slabs plus a 2D even-odd test
 * to decide whether a point belongs to the structure. Thickness relies on positions set by
 * ReShapeNormals, and volume relies on the thicknesses.
 */
using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Types
{
    class RTStructContourSeq
    {
        /// <summary>
        /// -1 when built with the parameterless constructor; otherwise whatever index the caller
        /// passes.
        /// </summary>
        public int Index;
        public List<RTStructPolygon> Polygons;
        /// <summary>
        /// Sum of the polygon volumes; it holds a value only after CalculateVolume has run.
        /// </summary>
        public double Volume;
        public RTStructContourSeq()
        {
            Polygons = new List<RTStructPolygon>();
            Index = -1;
        }
        public RTStructContourSeq(int index)
        {
            Polygons = new List<RTStructPolygon>();
            Index = index;
        }

        public void AddContour(RTStructPolygon polygon)
        {
            Polygons.Add(polygon);
        }

        /// <summary>
        /// Only a score strictly above 0 is taken, and on a tie the earliest polygon wins. Each
        /// polygon's Normalpos is then recomputed from its first vertex along that one direction,
        /// so all positions can be compared with each other.
        /// </summary>
        public void ReShapeNormals()
        {
            LinearAlgebra.Vector3 maxNormal = null;
            double maxScore = 0.0;
            foreach (RTStructPolygon polygon in Polygons)
                if (polygon.NormalCalculationScore > maxScore)
                {
                    maxScore = polygon.NormalCalculationScore;
                    maxNormal = polygon.Normal;
                }

            foreach (RTStructPolygon polygon in Polygons)
            {
                polygon.CalculateNormal(maxNormal);
                polygon.CalculateProjectedVerts();
            }

            // Sorted by position with the highest first. Equal positions end up in reverse of
            // their original order, because OrderBy is stable and the result is then reversed.
            Polygons = Polygons.OrderBy(poly => poly.Normalpos).Reverse().ToList();
        }

        public void CalculateVolume()
        {
            // Each polygon's volume uses PosThickness and NegThickness, so CalculateThickness must
            // run first; otherwise both fields are still 0 and every volume is 0.
            double contourVol = 0.0;
            foreach (RTStructPolygon polygon in Polygons)
            {
                polygon.CalculateVolume();
                contourVol += polygon.Volume;
            }
            Volume = contourVol;
        }

        public void CalculateThickness(double endCapThickness)
        {
            List<double> sortedDistances = new List<double>();
            List<double> deltaDistances = new List<double>();
            // Number of decimal places the gaps are rounded to. Positions closer than about
            // 0.000005 therefore give a gap of 0 and count as the same slice.
            int sign = 5;

            foreach (RTStructPolygon polygon in Polygons)
                sortedDistances.Add(polygon.Normalpos);

            sortedDistances.Sort();
            for (int i = 0; i < sortedDistances.Count - 1; i++)
                deltaDistances.Add(Math.Round((sortedDistances[i + 1] - sortedDistances[i]), sign));

            double[] posDinstances = new double[sortedDistances.Count];
            double[] negDinstances = new double[sortedDistances.Count];

            for (int i = 0; i < sortedDistances.Count; i++)
            {
                posDinstances[i] = endCapThickness;
                negDinstances[i] = -endCapThickness;
            }

            // Example with positions 0, 2, 2, 5: the gaps are 2, 0, 3. The positive halves become
            // 1, 1.5, 1.5 and endCapThickness for the last slice. The negative halves become
            // -endCapThickness for the first slice, then -1, -1, -1.5. Zero gaps are skipped, so
            // stacked duplicates take the next real gap.
            for (int i = 1; i < sortedDistances.Count; i++)
            {
                posDinstances[i - 1] = FindHalfNextPosDistance(i - 1, deltaDistances, endCapThickness);
                negDinstances[i] = FindHalfNextNegDistance(i - 1, deltaDistances, endCapThickness);
            }

            // Thicknesses are matched back to the polygons by exact equality with the unrounded
            // positions, so every polygon finds its own entry. Duplicates take the first matching
            // index, which holds the same values.
            foreach (RTStructPolygon polygon in Polygons)
                for (int i = 0; i < sortedDistances.Count; i++)
                    if (sortedDistances[i] == polygon.Normalpos)
                    {
                        polygon.NegThickness = negDinstances[i];
                        polygon.PosThickness = posDinstances[i];
                        break;
                    }
        }

        /// <summary>
        /// Scans forward from start for the first non-zero gap and returns half of it. If every gap
        /// from there on is zero, it returns the end cap value.
        /// </summary>
        public double FindHalfNextPosDistance(int start, List<double> distances, double endCapThickness)
        {
            for (int i = start; i < distances.Count; i++)
                if (distances[i] != 0.0)
                    return distances[i] / 2.0;

            return endCapThickness;
        }

        /// <summary>
        /// Scans backward from start and returns minus half of the first non-zero gap, or
        /// -endCapThickness if there is none.
        /// </summary>
        public double FindHalfNextNegDistance(int start, List<double> distances, double endCapThickness)
        {
            for (int i = start; i > -1; i--)
                if (distances[i] != 0.0)
                    return -(distances[i] / 2.0);

            return -endCapThickness;
        }

        /// <summary>
        /// Needs at least one polygon with its projection arrays filled. The point is projected
        /// once onto the first polygon's normal, which after ReShapeNormals is the normal of every
        /// polygon.
        /// </summary>
        public bool IsPointInStruct(Vector3 p)
        {
            int count = 0;
            double normProj = p.DotProduct(Polygons[0].Normal);
            double thickness;

            foreach (RTStructPolygon polygon in Polygons)
            {
                thickness = normProj - polygon.Normalpos;
                // A point is in the slab when it lies strictly between NegThickness and
                // PosThickness relative to the polygon's position, or exactly on its plane.
                if (thickness > 0.0 && thickness < polygon.PosThickness || (thickness < 0.0 && thickness > polygon.NegThickness) || thickness == 0.0)
                {
                    double tx = p.DotProduct(polygon.U);
                    double ty = p.DotProduct(polygon.V);

                    int i, j = 0;
                    bool inside = false;
                    // The same even-odd crossing test as RTStructPolygon.IsHit, written inline.
                    for (i = 0, j = polygon.NumOfVertecies - 1; i < polygon.NumOfVertecies; j = i++)
                        if ((polygon.VertY[i] > ty) != (polygon.VertY[j] > ty) && (tx < polygon.VertXX[i] * (ty - polygon.VertY[i]) / polygon.VertYY[i] + polygon.VertX[i]))
                            inside = !inside;
                    if (inside)
                        count++;
                }
            }

            // An odd number of containing polygons counts as inside. So a polygon that lies inside
            // another one whose slab also covers the point cancels it out.
            return count % 2 == 1;
        }

        public RTStructContourSeq Clone()
        {
            // Each polygon is copied through its own Clone, so reshaping or resizing the copy's
            // polygons leaves this sequence's list alone.
            RTStructContourSeq copy = new RTStructContourSeq(Index);
            copy.Volume = Volume;
            foreach (RTStructPolygon c in Polygons) copy.Polygons.Add(c.Clone());
            return copy;
        }
    }
}
