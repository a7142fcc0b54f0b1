/*
 * Represents one planar contour: its 3D vertices, an orthogonal U, V and Normal basis derived from
 * them, and the vertices projected into UV. CalculateProjection picks the two centroid offsets
 * closest to perpendicular as a starting basis and rebuilds it as orthogonal. It also records the
 * plane offset Normalpos and fills the projected arrays that CalculateArea and the even-odd test
 * in IsHit read. Reduce and both Optimize methods drop vertices and then recompute the projection,
 * which needs at least 3 vertices. PosThickness and NegThickness are set from outside and bound
 * the slab used by CalculateVolume and IsPointInsideVolume.
 */
using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Mice.Types
{
    class RTStructPolygon
    {
        public List<Vector3> Vertecies;
        public Vector3 Normal;
        public Vector3 U, V;        // Basis vectors
        /// <summary>
        /// Product of the lengths of the two centroid offsets chosen as the basis. It is larger
        /// when those two points lie far from the centroid.
        /// </summary>
        public double NormalCalculationScore;
        public double PosThickness;
        public double NegThickness;
        /// <summary>
        /// Distance of the plane from the origin along Normal, taken from the first vertex.
        /// </summary>
        public double Normalpos;
        public double Area;
        public double Volume;

        // Store some of the statistics
        public double MinU, MinV, MaxU, MaxV;
        public double[] VertX;      // U Coords. of Vertexes
        public double[] VertY;      // V Coords. of Vertexes
        public double[] VertXX;     // VertX[i-1] - VertX[i]
        public double[] VertYY;     // VertY[i-1] - VertY[i]
        /// <summary>
        /// The projection arrays are sized from this count, so it must equal Vertecies.Count before
        /// CalculateProjectedVerts runs.
        /// </summary>
        public int NumOfVertecies;
        /// <summary>
        /// Set by CalculateArea from the sign of the UV shoelace sum.
        /// </summary>
        public bool IsClockwise;

        public RTStructPolygon()
        {
            Vertecies = new List<Vector3>();
            Normal = new Vector3();
        }

        /// <summary>
        /// Columns 0 to 2 hold U, V and Normal, and the center goes into row 3, columns 0 to 2.
        /// </summary>
        public Matrix4 GetAffineTransform()
        {
            Matrix4 transform = Matrix4.Identity;
            Vector3 centerPos = GetCenter();

            transform[0, 0] = U[0];
            transform[1, 0] = U[1];
            transform[2, 0] = U[2];

            transform[0, 1] = V[0];
            transform[1, 1] = V[1];
            transform[2, 1] = V[2];

            transform[0, 2] = Normal[0];
            transform[1, 2] = Normal[1];
            transform[2, 2] = Normal[2];

            transform[3, 0] = centerPos[0];
            transform[3, 1] = centerPos[1];
            transform[3, 2] = centerPos[2];

            return transform;
        }

        /// <summary>
        /// The normal is cleared, and the basis, projection and area are all recomputed from the
        /// reversed vertex order.
        /// </summary>
        public void ChangeDirection()
        {
            Vertecies.Reverse();
            Normal = new Vector3();
            NumOfVertecies = Vertecies.Count;
            CalculateProjection();
            CalculateArea();
        }

        /// <summary>
        /// Uses the same basis columns as GetAffineTransform, without the translation.
        /// </summary>
        public Matrix3 GetTransform()
        {
            Matrix3 transform = Matrix3.Identity;

            transform[0, 0] = U[0];
            transform[1, 0] = U[1];
            transform[2, 0] = U[2];

            transform[0, 1] = V[0];
            transform[1, 1] = V[1];
            transform[2, 1] = V[2];

            transform[0, 2] = Normal[0];
            transform[1, 2] = Normal[1];
            transform[2, 2] = Normal[2];

            return transform;
        }

        /// <summary>
        /// verts is a flat x, y, z list; a length that is not a multiple of 3 makes verts[i + 1] or
        /// verts[i + 2] go out of range. With calculateProjection false, U, V and the projected
        /// arrays stay unset until CalculateProjection is called.
        /// </summary>
        public RTStructPolygon(double[] verts, bool calculateProjection = true)
        {
            Vertecies = new List<Vector3>();
            Normal = new Vector3();
            for (int i = 0; i < verts.Length; i += 3)
                Vertecies.Add(new Vector3(verts[i], verts[i + 1], verts[i + 2]));
            NumOfVertecies = Vertecies.Count;
            if (calculateProjection)
                CalculateProjection();
        }

        public Vector3 GetCenter()
        {
            Vector3 center = Vector3.Zero;
            foreach (Vector3 v in Vertecies) center += v;
            return center / Vertecies.Count;
        }

        public BoundingBox GetBounds()
        {
            BoundingBox b = new BoundingBox();
            b.ProcessPoints(Vertecies);
            return b;
        }

        /// <summary>
        /// Mean of the projected coordinates, so CalculateProjectedVerts must have run.
        /// </summary>
        public Vector2 GetProjectedCenter()
        {
            Vector2 center = Vector2.Zero;
            for (int i = 0; i < NumOfVertecies; i++)
            {
                center[0] += VertX[i];
                center[1] += VertY[i];
            }
            return center / NumOfVertecies;
        }

        /// <summary>
        /// Each vertex is passed through Clone, and the same projection rule as in the array
        /// constructor applies.
        /// </summary>
        public RTStructPolygon(List<Vector3> verts, bool calculateProjection = true)
        {
            Vertecies = new List<Vector3>();
            Normal = new Vector3();
            foreach (Vector3 v in verts)
                Vertecies.Add(v.Clone());
            NumOfVertecies = Vertecies.Count;
            if (calculateProjection)
                CalculateProjection();
        }

        /// <summary>
        /// Shoelace sum over each vertex and its previous one, where j wraps to the last vertex.
        /// Example: the square (0,0), (1,0), (1,1), (0,1) in UV gives the terms 0, 0, -1, -1 and a
        /// sum of -2. So IsClockwise is false and Area is 1; anticlockwise order gives a negative
        /// sum here.
        /// </summary>
        public void CalculateArea()
        {
            int i, j = 0;
            double area = 0.0;
            for (i = 0, j = NumOfVertecies - 1; i < NumOfVertecies; j = i++)
                area += VertX[i] * VertY[j] - VertY[i] * VertX[j];
            IsClockwise = area > 0.0;
            Area = Math.Abs(area / 2.0);
        }

        public void CalculateVolume()
        {
            CalculateArea();
            // The thickness is the full slab height. With PosThickness 1.5 and NegThickness -1 the
            // height is 2.5, so an area of 2 gives a volume of 5.
            Volume = Area * Math.Abs(PosThickness - NegThickness);
        }

        /// <summary>
        /// Only the normal and the plane offset change here; U, V and the projected arrays are left
        /// as they are.
        /// </summary>
        public void CalculateNormal(Vector3 newNormal)
        {
            Normal = newNormal.Normalize();
            Normalpos = Vertecies[0].DotProduct(Normal);
        }

        /// <summary>
        /// Rebuilds U and V so they are orthogonal to the normal and to each other. V keeps its
        /// direction and U is derived from it.
        /// </summary>
        public void CalculateNormal()
        {
            Vector3 newNormal = U.CrossProduct(V);
            CalculateNormal(newNormal);

            // Example: with U = (1,0,0) and V = (0,1,0), the normal is (0,0,1), nU points along
            // (-1,0,0) and nV points along (0,1,0).
            Vector3 nU = newNormal.CrossProduct(V);
            Vector3 nV = nU.CrossProduct(newNormal);

            U = nU.Normalize();
            V = nV.Normalize();
        }

        /// <summary>
        /// Fills the projected coordinates, the UV minimum and maximum values, and each edge vector
        /// from vertex i back to the previous vertex, which IsHit uses for its crossings.
        /// </summary>
        public void CalculateProjectedVerts()
        {
            int i, j = 0;
            VertX = new double[NumOfVertecies];
            VertY = new double[NumOfVertecies];
            VertXX = new double[NumOfVertecies];
            VertYY = new double[NumOfVertecies];
            MinU = Double.MaxValue;
            MinV = Double.MaxValue;
            MaxU = Double.MinValue;
            MaxV = Double.MinValue;

            for (i = 0; i < Vertecies.Count; i++)
            {
                VertX[i] = Vertecies[i].DotProduct(U);
                VertY[i] = Vertecies[i].DotProduct(V);
                if (VertX[i] < MinU) MinU = VertX[i];
                if (VertY[i] < MinV) MinV = VertY[i];
                if (VertX[i] > MaxU) MaxU = VertX[i];
                if (VertY[i] > MaxV) MaxV = VertY[i];
            }

            for (i = 0, j = Vertecies.Count - 1; i < Vertecies.Count; j = i++)
            {
                VertXX[i] = (VertX[j] - VertX[i]);
                VertYY[i] = (VertY[j] - VertY[i]);
            }
        }

        public void CalculateProjection()
        {
            // Needs at least 3 vertices; with fewer it throws.
            if (Vertecies.Count >= 3)
            {
                Vector3[] norms = new Vector3[Vertecies.Count];
                Vector3[] normsnorm = new Vector3[Vertecies.Count];
                Vector3 centroid = new Vector3();
                for (int i = 0; i < Vertecies.Count; i++)
                    centroid += (Vertecies[i]);
                centroid /= Vertecies.Count;
                for (int i = 0; i < Vertecies.Count; i++)
                {
                    norms[i] = Vertecies[i] - centroid;
                    normsnorm[i] = norms[i].Normalize();
                }
                // Searches every vertex pair for the two centroid offsets with the smallest
                // absolute cosine, that is, the pair closest to perpendicular. The first pair
                // found wins a tie.
                int max_u = 0, max_v = 0;
                double dot, dot_max = Double.MaxValue;
                for (int i = 0; i < Vertecies.Count - 1; i++)
                {
                    for (int j = i + 1; j < Vertecies.Count; j++)
                    {
                        dot = Math.Abs(normsnorm[i].DotProduct(normsnorm[j]));
                        if (dot < dot_max)
                        {
                            dot_max = dot;
                            max_u = i;
                            max_v = j;
                        }
                    }
                }
                U = norms[max_u];
                V = norms[max_v];
                NormalCalculationScore = U.Norm() * V.Norm();
                // The orthogonal basis is rebuilt before projecting, because the projection reads
                // U and V.
                CalculateNormal();
                CalculateProjectedVerts();
            }
            else
                throw new Exception("Need 3 vertecies to calculate a normal vector.");
        }

        /// <summary>
        /// Each pass drops interior vertices whose distance from the line through their two
        /// neighbours is at most minDistance; the cross product length divided by the base length
        /// is that distance. Neighbours come from the list as it stood at the start of the pass, so
        /// two adjacent vertices can both go in one pass. The first and last vertices are always
        /// kept.
        /// </summary>
        internal void Reduce(double minDistance, int maxIterations, double maxAreaDiff)
        {
            for (int i = 0; i < maxIterations; i++)
            {
                List<Vector3> newVectors = new List<Vector3>();
                newVectors.Add(Vertecies[0]);
                for (int j = 1; j < Vertecies.Count - 1; j++)
                {
                    Vector3 prev = Vertecies[j - 1];
                    Vector3 next = Vertecies[j + 1];
                    Vector3 current = Vertecies[j];
                    double norm = (current - prev).CrossProduct(current - next).Norm() / (next - prev).Norm();
                    if (norm > minDistance)
                        newVectors.Add(Vertecies[j]);
                }
                newVectors.Add(Vertecies[Vertecies.Count - 1]);
                // Stops once a pass removes nothing. A result of 2 or fewer vertices is thrown
                // away and the list stays unchanged.
                if (Vertecies.Count == newVectors.Count) break;
                if (newVectors.Count > 2)
                {
                    Vertecies = newVectors;
                    NumOfVertecies = Vertecies.Count;
                }
            }
            // Recomputed even when no vertex was removed.
            CalculateProjection();
        }

        /// <summary>
        /// The cross product length is twice the area of the triangle from the last kept vertex to
        /// vertices j and j + 1. A large triangle keeps vertex j; a small one drops it, keeps j + 1
        /// and moves past it.
        /// </summary>
        public bool Optimize(double maxNorm, int iterations)
        {
            int prevCount = Int32.MaxValue;
            for (int i = 0; i < iterations; i++)
            {
                List<Vector3> newVectors = new List<Vector3>();
                newVectors.Add(Vertecies[0]);
                Vector3 prev = Vertecies[0];

                for (int j = 1; j < Vertecies.Count - 1; j++)
                {
                    Vector3 second = prev - Vertecies[j];
                    Vector3 third = prev - Vertecies[j + 1];
                    double norm = Math.Abs(second.CrossProduct(third).Norm());

                    if (norm > maxNorm)
                    {
                        newVectors.Add(Vertecies[j]);
                        prev = Vertecies[j];
                    }
                    else
                    {
                        newVectors.Add(Vertecies[j + 1]);
                        prev = Vertecies[j + 1];
                        j++;
                    }
                }
                // Returns false when fewer than 3 vertices survive a pass. Removals from earlier
                // passes stay in place, and the projection is not recomputed.
                if (newVectors.Count < 3)
                    return false;
                // Stops when a pass keeps as many vertices as the pass before it; the count
                // compared is taken before the last vertex is appended.
                if (prevCount == newVectors.Count)
                    break;
                prevCount = newVectors.Count;
                newVectors.Add(Vertecies[Vertecies.Count - 1]);

                Vertecies = newVectors;
                NumOfVertecies = Vertecies.Count;
            }
            CalculateProjection();
            return true;
        }

        /// <summary>
        /// Drops a vertex when the segment after it has a cross product compared equal to
        /// Vector3.Zero with the last kept direction. That direction is updated only when a vertex
        /// is kept.
        /// </summary>
        public void Optimize()
        {
            List<Vector3> newVectors = new List<Vector3>();
            newVectors.Add(Vertecies[0]);
            Vector3 second = Vertecies[0] - Vertecies[1];

            for (int i = 1; i < Vertecies.Count - 1; i++)
            {
                Vector3 third = Vertecies[i] - Vertecies[i + 1];
                Vector3 sum = third.CrossProduct(second);
                if (!sum.Equals(Vector3.Zero))
                {
                    newVectors.Add(Vertecies[i]);
                    second = Vertecies[i] - Vertecies[i + 1];
                }
            }
            newVectors.Add(Vertecies[Vertecies.Count - 1]);

            Vertecies = newVectors;
            NumOfVertecies = Vertecies.Count;
            CalculateProjection();
        }

        /// <summary>
        /// Uses the same slab test as IsPointInStruct: strictly between NegThickness and
        /// PosThickness relative to Normalpos, or exactly on the plane, followed by the UV test.
        /// </summary>
        public bool IsPointInsideVolume(Vector3 p, double normalProjection)
        {
            double thickness = normalProjection - Normalpos;
            return (thickness > 0.0 && thickness < PosThickness || (thickness < 0.0 && thickness > NegThickness) || thickness == 0.0) && IsHit(p.DotProduct(U), p.DotProduct(V));
        }

        /// <summary>
        /// Even-odd test with a ray toward larger U: an edge counts when its V range straddles ty
        /// and its crossing lies to the right of tx. The division runs only for straddling edges,
        /// whose VertYY is non-zero. Example: for the unit square and point (0.5, 0.5), only the
        /// edge at U = 1 counts, so the result is true.
        /// </summary>
        public bool IsHit(double tx, double ty)
        {
            int i, j = 0;
            bool inside = false;
            for (i = 0, j = NumOfVertecies - 1; i < NumOfVertecies; j = i++)
                if ((VertY[i] > ty) != (VertY[j] > ty) && (tx < VertXX[i] * (ty - VertY[i]) / VertYY[i] + VertX[i]))
                    inside = !inside;
            return inside;
        }

        /// <summary>
        /// Vertices and vectors go through their Clone methods and the arrays through Array.Clone,
        /// so the copy's projection arrays are separate from this one's.
        /// </summary>
        public RTStructPolygon Clone()
        {
            RTStructPolygon copy = new RTStructPolygon();
            foreach (Vector3 c in Vertecies) copy.Vertecies.Add(c.Clone());
            copy.Normal = Normal.Clone();
            copy.U = U.Clone();
            copy.V = V.Clone();
            copy.PosThickness = PosThickness;
            copy.NegThickness = NegThickness;
            copy.Normalpos = Normalpos;
            copy.VertX = VertX.Clone() as double[];
            copy.VertY = VertY.Clone() as double[];
            copy.VertXX = VertXX.Clone() as double[];
            copy.VertYY = VertYY.Clone() as double[];
            copy.NumOfVertecies = NumOfVertecies;
            copy.Area = Area;
            copy.MaxU = MaxU;
            copy.MaxV = MaxV;
            copy.MinU = MinU;
            copy.MinV = MinV;
            copy.Volume = Volume;
            copy.NormalCalculationScore = NormalCalculationScore;
            return copy;
        }
    }
}
