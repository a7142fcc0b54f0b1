using System;
using System.Collections.Generic;
using System.Linq;
using Kitware.VTK;
using Mice.Utility.VTK;
using Mice.LinearAlgebra;

namespace Mice.Types
{
    /// <summary>
    /// One region of interest: contour sequences keyed by index, plus derived volume, bounds and
    /// optional VTK meshes.
    /// </summary>
    internal class RTStruct
    {
        public vtkPolyData Mesh { get; set; }

        public vtkPolyData Contours { get; set; }

        public string ROIName;
        public string Tag;
        public int ROINumber;
        public ROIInterpretedType InterpretedType;
        public Dictionary<int, RTStructContourSeq> ContourSeqs;
        public double Volume;

        public bool SinglePolygon = false;
        public BoundingBox Bounds;

        /// <summary>
        /// ROINumber -1 marks a struct not yet numbered.
        /// </summary>
        public RTStruct()
        {
            ContourSeqs = new Dictionary<int, RTStructContourSeq>();
            ROIName = "";
            ROINumber = -1;
            Bounds = new BoundingBox();
            InterpretedType = ROIInterpretedType.SUPPORT;
            Tag = "";
        }

        public RTStruct(string name, int roinumber, ROIInterpretedType interpretedType)
        {
            ContourSeqs = new Dictionary<int, RTStructContourSeq>();
            ROIName = name;
            ROINumber = roinumber;
            Bounds = new BoundingBox();
            InterpretedType = interpretedType;
            Tag = "";
        }

        /// <summary>
        /// Initialize this structure with normals and volume and reinitialize thickness and bounds
        /// </summary>
        public void Initialize()
        {
            // Cached meshes are dropped first because the steps below change the geometry they
            // were built from; they are not rebuilt here.
            Mesh = null;
            Contours = null;
            // Order matters: thickness uses the aligned normals, and bounds reads the thickness it
            // sets.
            ReShapeNormals();
            CalculateThickness();
            CalculateVolume();
            CalculateBounds();
        }

        /// <summary>
        /// Initialize with predefined end cap thickness
        /// </summary>
        /// <param name="endCapThickness"></param>
        public void Initialize(double endCapThickness)
        {
            Mesh = null;
            Contours = null;
            ReShapeNormals();
            CalculateThickness(endCapThickness);
            CalculateVolume();
            CalculateBounds();
        }

        /// <summary>
        /// Calculate the bounding box for this structure
        /// The bounding box includes any thickness of planar polygons
        /// </summary>
        public void CalculateBounds()
        {
            // Starts from a fresh box, so a struct with no polygons keeps the box's empty initial
            // state.
            Bounds = new BoundingBox();
            foreach (RTStructContourSeq cSeq in ContourSeqs.Values)
            {
                foreach (RTStructPolygon p in cSeq.Polygons)
                {
                    // Each vertex is pushed out along the normal by both thicknesses, so flat
                    // contours give a box with depth.
                    Vector3 posD = p.PosThickness * p.Normal;
                    Vector3 negD = p.NegThickness * p.Normal;
                    foreach (Vector3 v in p.Vertecies)
                    {
                        Bounds.ProcessPoint(v + posD);
                        Bounds.ProcessPoint(v + negD);
                    }
                }
            }
        }

        /// <summary>
        /// Calculates if the normal positions of the polygons in this RTStruct are evenly spaced within the tolerance
        /// </summary>
        /// <param name="tolerance"></param>
        /// <returns></returns>
        public bool IsNormalPosEven(double tolerance)
        {
            // Each sequence is checked on its own; positions are rounded to 3 decimals and
            // deduplicated before the gaps are compared.
            foreach (RTStructContourSeq cSeq in ContourSeqs.Values)
            {
                List<double> list = new List<double>();
                foreach (RTStructPolygon p in cSeq.Polygons)
                {
                    list.Add(Math.Round(p.Normalpos, 3));
                }
                list.Sort();
                list = list.Distinct().ToList();
                // Two or fewer distinct positions always count as even.
                if (list.Count > 2)
                {
                    double prevDif = Math.Abs(list[0] - list[1]);
                    for (int j = 2; j < list.Count; j++)
                    {
                        double d = Math.Abs(list[j] - list[j - 1]);
                        // A gap within tolerance is treated as a duplicate slice and skipped;
                        // larger gaps must differ from the first gap by at most the tolerance.
                        // Example with tolerance 0.1: positions 0, 2, 4, 6.5 give gaps 2, 2, 2.5,
                        // and 2.5 fails.
                        if (d > tolerance)
                        {
                            //Breaks non-uniformity
                            if (Math.Abs(d - prevDif) > tolerance)
                                return false;
                        }
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Returns a struct with the same identity but no contours; the copies made below are never
        /// added.
        /// </summary>
        public RTStruct Subdivide()
        {
            //Create new struct
            RTStruct newStruct = new RTStruct(ROIName, ROINumber, InterpretedType);

            //Loop over all contoursequences
            foreach (RTStructContourSeq cSeq in ContourSeqs.Values)
            {
                //Create local copy of polygons in this cSeq
                List<RTStructPolygon> pCopy = new List<RTStructPolygon>();
                foreach (RTStructPolygon p in cSeq.Polygons)
                {
                    pCopy.Add(p.Clone());
                }
            }

            return newStruct;
        }

        /// <summary>
        /// Interpolate between two polygons, returns an empty polygon
        /// </summary>
        /// <param name="p1"></param>
        /// <param name="p2"></param>
        /// <param name="numOfDivisions"></param>
        /// <returns></returns>
        public RTStructPolygon Interpolate(RTStructPolygon p1, RTStructPolygon p2, int numOfDivisions)
        {
            return new RTStructPolygon();
        }

        /// <summary>
        /// Add a contour to this struct with a specified index
        /// </summary>
        /// <param name="polygon"></param>
        /// <param name="index"></param>
        public void AddContour(RTStructPolygon polygon, int index)
        {
            // Creates the sequence on first use of an index; the polygon is appended, not merged.
            if (!ContourSeqs.ContainsKey(index))
            {
                ContourSeqs.Add(index, new RTStructContourSeq(index));
            }

            ContourSeqs[index].AddContour(polygon);
        }

        /// <summary>
        /// Make sure that all children use normal
        /// </summary>
        public void ReShapeNormals()
        {
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                kvp.Value.ReShapeNormals();
            }
        }

        /// <summary>
        /// Calculate the approximated volume based only on interpolation of the polygons
        /// </summary>
        public void CalculateVolume()
        {
            double volume = 0;
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                // Each sequence recomputes its own volume before it is summed, so the total never
                // uses a stale part.
                kvp.Value.CalculateVolume();
                volume += kvp.Value.Volume;
            }
            Volume = volume;
        }

        /// <summary>
        /// Removes all vertecies that will not disrupt the shape more than the preset
        /// </summary>
        /// <param name="minDistance"></param>
        internal void Reduce(double minDistance, int maxIterations, double maxAreaDiff)
        {
            // Works per polygon only; volume and bounds are not recomputed, so call Initialize
            // afterwards if they are needed.
            foreach (var kvp in ContourSeqs)
            {
                foreach (var p in kvp.Value.Polygons)
                {
                    p.Reduce(minDistance, maxIterations, maxAreaDiff);
                }
            }
        }

        /// <summary>
        /// Runs optimization on all children removing "hairs" and complexity with less vertecies
        /// </summary>
        /// <param name="maxNorm"></param>
        /// <param name="iterations"></param>
        internal void Optimize(double maxNorm, int iterations)
        {
            // The list is not cleared per sequence, so already-removed polygons are removed again
            // from later sequences; Remove on a missing item does nothing.
            List<RTStructPolygon> emptyThisTime = new List<RTStructPolygon>();
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                foreach (RTStructPolygon p in kvp.Value.Polygons)
                {
                    // A false result marks the polygon for removal; removal waits until the loop
                    // ends because a list cannot change during enumeration.
                    if (!p.Optimize(maxNorm, iterations))
                    {
                        emptyThisTime.Add(p);
                    }
                }
                foreach (RTStructPolygon p in emptyThisTime)
                {
                    kvp.Value.Polygons.Remove(p);
                }
            }
            // Geometry changed, so normals, thickness, volume and bounds are rebuilt and the
            // meshes cleared, using the default thickness.
            this.Initialize();
        }

        /// <summary>
        /// Add thickness to all polygons
        /// This is needed for the struct to be "reslicable" because for some
        /// inexlicable reason the normals have to be perpendicular to the actual contour.
        /// </summary>
        public void CalculateThickness()
        {
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                // Default 0.0001 gives flat contours a small non-zero thickness.
                kvp.Value.CalculateThickness(0.0001);
            }
        }

        /// <summary>
        /// Add a predefined cap thickness to all polygons
        /// </summary>
        public void CalculateThickness(double endCapThickness)
        {
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                kvp.Value.CalculateThickness(endCapThickness);
            }
        }

        /// <summary>
        /// Rerturns true if the point is inside this structure (Triangle mesh)
        /// </summary>
        /// <param name="p"></param>
        /// <returns></returns>
        public bool IsPointInStruct(Vector3 p)
        {
            // A point inside any one sequence counts; an empty struct never contains a point.
            foreach (RTStructContourSeq cSeq in ContourSeqs.Values)
            {
                if (cSeq.IsPointInStruct(p))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Get the boundingbox in voxels, expanded to always enclose all world coordinates.
        /// </summary>
        /// <param name="image"></param>
        /// <returns></returns>
        public int[] GetVoxelBounds(Image4DFloat image)
        {
            // The projected box is taken over all eight corners, because the image axes may be
            // rotated against world axes.
            List<Vector3> edges = new List<Vector3>();
            edges.Add(new Vector3(Bounds.XMin, Bounds.YMin, Bounds.ZMin));
            edges.Add(new Vector3(Bounds.XMax, Bounds.YMin, Bounds.ZMin));
            edges.Add(new Vector3(Bounds.XMin, Bounds.YMax, Bounds.ZMin));
            edges.Add(new Vector3(Bounds.XMax, Bounds.YMax, Bounds.ZMin));
            edges.Add(new Vector3(Bounds.XMin, Bounds.YMin, Bounds.ZMax));
            edges.Add(new Vector3(Bounds.XMax, Bounds.YMin, Bounds.ZMax));
            edges.Add(new Vector3(Bounds.XMin, Bounds.YMax, Bounds.ZMax));
            edges.Add(new Vector3(Bounds.XMax, Bounds.YMax, Bounds.ZMax));

            Vector3 min = new Vector3(Double.MaxValue, Double.MaxValue, Double.MaxValue);
            Vector3 max = new Vector3(Double.MinValue, Double.MinValue, Double.MinValue);
            foreach (Vector3 v in edges)
            {
                // Unclamped voxel indices, so corners outside the image may be negative or too
                // large until clamped below.
                Vector3 vLocal = image.GetHitVoxelLocalNoLimit(image.WorldPointToLocal(v));
                if (vLocal[0] < min[0])
                {
                    min[0] = vLocal[0];
                }
                if (vLocal[1] < min[1])
                {
                    min[1] = vLocal[1];
                }
                if (vLocal[2] < min[2])
                {
                    min[2] = vLocal[2];
                }
                if (vLocal[0] > max[0])
                {
                    max[0] = vLocal[0];
                }
                if (vLocal[1] > max[1])
                {
                    max[1] = vLocal[1];
                }
                if (vLocal[2] > max[2])
                {
                    max[2] = vLocal[2];
                }
            }

            //Just in case
            if (min[0] < 0)
            {
                min[0] = 0;
            }
            if (min[1] < 0)
            {
                min[1] = 0;
            }
            if (min[2] < 0)
            {
                min[2] = 0;
            }
            if (max[0] > image.SizeX - 1)
            {
                max[0] = image.SizeX - 1;
            }
            if (max[1] > image.SizeY - 1)
            {
                max[1] = image.SizeY - 1;
            }
            if (max[2] > image.SizeZ - 1)
            {
                max[2] = image.SizeZ - 1;
            }

            // Truncation toward zero is a floor here because values are already at least 0; the
            // result is minX, minY, minZ, maxX, maxY, maxZ, all inclusive.
            return new int[] { (int)min[0], (int)min[1], (int)min[2], (int)max[0], (int)max[1], (int)max[2] };
        }

        /// <summary>
        /// Overridden ToString method
        /// </summary>
        /// <returns></returns>
        public override string ToString()
        {
            return ROIName;
        }

        /// <summary>
        /// Returns a list of all vertecies in the structure. Points are not guaranteed to follow any kind of order.
        /// </summary>
        /// <returns></returns>
        public List<Vector3> GetAllPoints()
        {
            // Only raw vertices; the thickness offsets used in the bounds are not included.
            List<Vector3> points = new List<Vector3>();
            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                foreach (RTStructPolygon p in kvp.Value.Polygons)
                {
                    points.AddRange(p.Vertecies);
                }
            }
            return points;
        }

        /// <summary>
        /// Calculates if possible and set the structure mesh (vtkPolyData)
        /// can fail is normals are not even.
        /// </summary>
        public void CalculateMesh()
        {
            try
            {
                // The mesh is built only for evenly spaced slices within 0.1; otherwise Mesh keeps
                // its previous value, while a build failure sets it to null.
                if (IsNormalPosEven(0.1))
                {
                    Mesh = VTKProcessor.StructToMesh(this, false);
                }
            }
            catch
            {
                Mesh = null;
            }
        }

        /// <summary>
        /// Converts the structure to an open VTK Polydata
        /// </summary>
        public void CalculateContours()
        {
            try
            {
                // Any failure leaves Contours null; the exception is swallowed.
                Contours = VTKProcessor.StructToContours(this);
            }
            catch
            {
                Contours = null;
            }
        }

        /// <summary>
        /// Returns a "slice" of this structure based on the specified minimum area.
        /// </summary>
        /// <param name="origin"></param>
        /// <param name="spacing"></param>
        /// <param name="normal"></param>
        /// <param name="size"></param>
        /// <param name="minArea"></param>
        /// <returns></returns>
        public RTStruct Reslice(Vector3 origin, Vector3 spacing, Vector3 normal, int[] size, double minArea)
        {
            // May return null; the collection's ReSlice drops null results.
            return VTKProcessor.StructReslice(this, origin, spacing, normal, size, minArea, false);
        }

        /// <summary>
        /// Make a deep copy of this structure
        /// </summary>
        /// <returns></returns>
        public RTStruct Clone()
        {
            // The meshes are not copied; the clone must rebuild them. SinglePolygon is also not
            // carried over.
            RTStruct newStruct = new RTStruct(ROIName, ROINumber, InterpretedType);

            newStruct.Volume = Volume;
            newStruct.Bounds = Bounds.Clone();
            newStruct.Tag = Tag;

            foreach (KeyValuePair<int, RTStructContourSeq> kvp in ContourSeqs)
            {
                newStruct.ContourSeqs.Add(kvp.Key, kvp.Value.Clone());
            }

            return newStruct;
        }
    }
}
