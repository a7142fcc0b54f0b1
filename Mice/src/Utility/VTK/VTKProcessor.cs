/*
 * Converts between voxel images, RTStruct contour sets and VTK polygon meshes, letting one
 * conversion run at a time through a shared static ticket queue. ImageIsoToStruct extracts an
 * isosurface with marching cubes, selects connected regions, cleans it, fills holes, orients
 * normals and then slices the mesh into planar contours with StructReslice. StructReslice builds a
 * mesh with StructToMesh when the structure has none. Calls passed force skip the queue and leave
 * it untouched, because their caller already holds the head of the queue. Callers not passing
 * force wait in AwaitStart and call Dequeue before returning, and any exception becomes a null
 * result.
 */
using Kitware.VTK;
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Mice.Utility.VTK
{
    /// <summary>
    /// Stateless apart from the process queue, so every member is static and callers on any thread
    /// share the same queue.
    /// </summary>
    static class VTKProcessor
    {
        /// <summary>
        /// Chooses how ImageIsoToStruct keeps connected regions of the isosurface.
        /// </summary>
        public enum ConnectivityFilterExtractionMode
        {
            AllRegions,
            /// <summary>
            /// Keeps the numRegions regions with the largest sizes reported by the connectivity
            /// filter.
            /// </summary>
            LargestRegions,
            /// <summary>
            /// Keeps regions named by one-based indices in a comma-separated string.
            /// </summary>
            SpecificRegions
        }

        #region process queue
        /// <summary>
        /// FIFO of job tickets; the ticket at the head is the job currently allowed to run. Every
        /// access in this class locks on the queue itself.
        /// </summary>
        public static Queue<Guid> ProcessQueue = new Queue<Guid>();
        /// <summary>
        /// True while any job is running or waiting; read without taking the lock.
        /// </summary>
        public static bool Busy { get { return ProcessQueue.Count > 0; } }

        #region contour Image Iso Value

        /// <summary>
        /// iso is the marching-cubes threshold applied to the first volume only. numRegions is used
        /// only by LargestRegions and sRegions only by SpecificRegions. The result holds one
        /// structure with ROI number 1, or null on failure.
        /// </summary>
        public static RTStructCollection ImageIsoToStruct(Image4DFloat image, double iso, int numRegions, string sRegions, ConnectivityFilterExtractionMode klr, string roiName, ROIInterpretedType roiType)
        {
            AwaitStart();
            try
            {
                // Only element 0 of the returned array is contoured; any further volumes are
                // ignored.
                vtkImageData[] imageData = image.ToVTKImageData();
                vtkMarchingCubes contour = vtkMarchingCubes.New();
                contour.SetInputData(imageData[0]);
                contour.ComputeNormalsOn();
                contour.ComputeGradientsOn();
                contour.SetValue(0, iso);
                vtkPolyDataConnectivityFilter connectivityFilter = vtkPolyDataConnectivityFilter.New();
                connectivityFilter.SetInputConnection(contour.GetOutputPort());
                switch (klr)
                {
                    case ConnectivityFilterExtractionMode.AllRegions:
                        connectivityFilter.SetExtractionModeToAllRegions();
                        break;

                    case ConnectivityFilterExtractionMode.LargestRegions:
                        // A single region uses VTK's built-in largest-region mode; more regions
                        // need the sizes ranked by hand below.
                        if (numRegions == 1)
                        {
                            connectivityFilter.SetExtractionModeToLargestRegion();
                        }
                        else
                        {
                            connectivityFilter.SetExtractionModeToAllRegions();
                            // The filter must run once in all-regions mode so that GetRegionSizes
                            // has values to rank.
                            connectivityFilter.Update();

                            vtkIdTypeArray regions = connectivityFilter.GetRegionSizes();
                            long numValues = regions.GetNumberOfValues();

                            Dictionary<int, long> regionsDict = new Dictionary<int, long>();

                            for (int i = 0; i < numValues; i++)
                            {
                                regionsDict.Add(i, regions.GetValue(i));
                            }

                            // OrderByDescending is stable, so equal sizes keep ascending region
                            // ids: sizes [5, 20, 20, 3] with numRegions 2 select regions 1 and 2.
                            var x = regionsDict.OrderByDescending(pair => pair.Value);
                            int num = 0;

                            connectivityFilter.SetExtractionModeToSpecifiedRegions();

                            foreach (var pair in x)
                            {
                                connectivityFilter.AddSpecifiedRegion(pair.Key);
                                ++num;
                                // If numRegions is zero or negative, num never equals it after the
                                // increment, so every region is added; a count above the region
                                // total also adds them all.
                                if (num == numRegions) break;
                            }
                            connectivityFilter.Update();
                        }

                        break;

                    case ConnectivityFilterExtractionMode.SpecificRegions:
                        connectivityFilter.SetExtractionModeToSpecifiedRegions();
                        // Spaces are stripped and entries are one-based: "1, 3" selects regions 0
                        // and 2. Non-numeric entries are skipped, so an empty string selects no
                        // region.
                        foreach (string region in sRegions.Replace(" ", "").Split(',')) if (int.TryParse(region, out int n)) connectivityFilter.AddSpecifiedRegion(n - 1);
                        break;

                    default:
                        break;
                }

                vtkCleanPolyData cleanPolyData = vtkCleanPolyData.New();
                cleanPolyData.SetInputConnection(connectivityFilter.GetOutputPort());

                vtkFillHolesFilter fillHolesFilter = vtkFillHolesFilter.New();
                // Closes holes up to this size so the surface is watertight before normals are
                // computed and the mesh is sliced.
                fillHolesFilter.SetHoleSize(10000);
                fillHolesFilter.SetInputConnection(cleanPolyData.GetOutputPort());

                vtkPolyDataNormals connectivityNormals = vtkPolyDataNormals.New();
                connectivityNormals.SetInputConnection(fillHolesFilter.GetOutputPort());
                // Turns all normals consistently outward across the surface.
                connectivityNormals.AutoOrientNormalsOn();
                connectivityNormals.Update();

                RTStructCollection outputStructure = new RTStructCollection();
                RTStruct rTStruct = new RTStruct(roiName, 1, roiType);
                rTStruct.Mesh = connectivityNormals.GetOutput();
                // Slices the mesh into size[2] contours starting at the image position along
                // DirectionZ, stepping by the voxel size. minArea 0 keeps only polygons of
                // positive area. force is true because this method already holds the queue.
                rTStruct = StructReslice(rTStruct, image.Position, image.VoxelSize, image.DirectionZ, image.Size, 0, true);
                outputStructure.RTStructs.Add(rTStruct);
                Dequeue();
                // StructReslice returns null on its own failure, which turns the whole result into
                // null.
                return rTStruct != null ? outputStructure : null;
            }
            catch { }
            // Reached only through the catch, so the ticket is still released before returning.
            Dequeue();
            return null;
        }

        #endregion

        #region Struct reslice

        /// <summary>
        /// Cuts a mesh with size[2] parallel planes and turns each closed cut line into a contour.
        /// The first plane passes through origin, and each later plane origin moves by spacing *
        /// normal.
        /// </summary>
        public static RTStruct StructReslice(RTStruct structure, Vector3 origin, Vector3 spacing, Vector3 normal, int[] size, double minArea, bool force = false)
        {
            // force means the caller already holds the queue, so this call neither waits nor
            // dequeues.
            if (!force) AwaitStart();
            try
            {
                vtkPolyData mesh = null;
                if (structure.Mesh == null)
                {
                    // Structures without a mesh are first surfaced from their contours; force
                    // avoids a second wait on the queue.
                    mesh = StructToMesh(structure, true);
                }
                else
                {
                    mesh = structure.Mesh;
                }

                if (mesh != null)
                {
                    RTStruct outputStructure = new RTStruct(structure.ROIName, structure.ROINumber, structure.InterpretedType);

                    vtkPlane plane = vtkPlane.New();
                    plane.SetOrigin(origin[0], origin[1], origin[2]);
                    plane.SetNormal(normal[0], normal[1], normal[2]);
                    vtkCutter cutter = vtkCutter.New();
                    cutter.SetInputData(mesh);
                    cutter.SetCutFunction(plane);
                    vtkStripper stripper = vtkStripper.New();
                    stripper.SetInputConnection(cutter.GetOutputPort());
                    // A very large maximum length lets the stripper join the cut segments into
                    // long polylines, so each cell is usually one whole contour.
                    stripper.SetMaximumLength(10000000);

                    Vector3 dis = origin;
                    Vector3 step = spacing * normal;
                    for (int i = 0; i < size[2]; i++)
                    {
                        // Update reruns the cutter, which picks up the plane origin moved at the
                        // end of the previous iteration.
                        stripper.Update();
                        vtkPolyData output = stripper.GetOutput();
                        List<Vector3> vertices = new List<Vector3>();
                        for (int j = 0; j < output.GetNumberOfCells(); j++)
                        {
                            vtkCell cell = output.GetCell(j);
                            vertices = new List<Vector3>();
                            vtkIdList points = cell.GetPointIds();

                            for (long k = points.GetNumberOfIds(), l = 0; l < k; l++) vertices.Add((Vector3)output.GetPoint(points.GetId(l)));

                            // Fewer than three points cannot enclose an area, so such cells are
                            // dropped.
                            if (vertices.Count > 2)
                            {
                                RTStructPolygon polygon = new RTStructPolygon(vertices, true);
                                polygon.CalculateArea();

                                // The comparison is strict, so with minArea 0 degenerate zero-area
                                // polygons are discarded.
                                if (polygon.Area > minArea)
                                {
                                    outputStructure.AddContour(polygon, structure.ROINumber);
                                }
                            }
                        }
                        dis += step;
                        plane.SetOrigin(dis[0], dis[1], dis[2]);
                    }

                    // Run once after all contours are added.
                    outputStructure.Initialize();

                    if (!force) Dequeue();
                    return outputStructure;
                }
            }
            catch { }
            if (!force) Dequeue();
            return null;
        }

        #endregion

        #region struct to mesh

        /// <summary>
        /// Groups polygons into layers by rounded Normalpos and moves them into the frame of the
        /// first polygon. Each layer is rescaled and stacked at integer z, then surfaced with
        /// vtkVoxelContoursToSurfaceFilter. The result is mapped back to patient coordinates,
        /// cleaned, hole-filled and given outward normals.
        /// </summary>
        public static vtkPolyData StructToMesh(RTStruct structure, bool force = false)
        {
            if (!force) AwaitStart();
            try
            {
                // Number of decimals used to merge slice positions: 12.0004 and 11.9996 both round
                // to 12.000 and share one layer.
                int order = 3;

                vtkPoints points = vtkPoints.New();
                vtkCellArray polys = vtkCellArray.New();
                Dictionary<double, List<RTStructPolygon>> polygonDict = new Dictionary<double, List<RTStructPolygon>>();
                Dictionary<RTStructPolygon, List<Vector3>> transformedVertices = new Dictionary<RTStructPolygon, List<Vector3>>();
                Matrix3 matrix = Matrix3.Identity;
                Vector3 center = Vector3.Zero;
                // zMin and zMax track unrounded positions and later set the z scale back to real
                // spacing.
                double zMin = double.MaxValue;
                double zMax = double.MinValue;
                double xFactor = 1;
                double yFactor = 1;
                double minXDim = double.MaxValue;
                double minYDim = double.MaxValue;
                double maxXDim = double.MinValue;
                double maxYDim = double.MinValue;

                bool initMatrix = false;

                foreach (RTStructContourSeq contourSeq in structure.ContourSeqs.Values)
                {
                    foreach (RTStructPolygon contour in contourSeq.Polygons)
                    {
                        if (contour.Normalpos > zMax) zMax = contour.Normalpos;
                        if (contour.Normalpos < zMin) zMin = contour.Normalpos;

                        double normalpos = Math.Round(contour.Normalpos, order);
                        if (!polygonDict.ContainsKey(normalpos)) polygonDict.Add(normalpos, new List<RTStructPolygon>());
                        polygonDict[normalpos].Add(contour);
                        // Only the first polygon's transform and center are used, so all contours
                        // are assumed to lie in parallel planes.
                        if (!initMatrix)
                        {
                            matrix = contour.GetTransform();
                            center = contour.GetCenter();
                            initMatrix = true;
                        }
                    }
                }

                foreach (KeyValuePair<double, List<RTStructPolygon>> pair in polygonDict)
                {
                    foreach (RTStructPolygon polygon in pair.Value)
                    {
                        if (!transformedVertices.ContainsKey(polygon)) transformedVertices.Add(polygon, new List<Vector3>());

                        double xmin = double.MaxValue;
                        double ymin = double.MaxValue;
                        double xmax = double.MinValue;
                        double ymax = double.MinValue;

                        for (int i = 0; i < polygon.Vertecies.Count; i++)
                        {
                            // Shifts to the shared center, then rotates so the contour lies in the
                            // x-y plane of the local frame.
                            Vector3 transformed = matrix * (polygon.Vertecies[i] - center);

                            transformedVertices[polygon].Add(transformed);

                            if (transformed[0] < xmin) xmin = transformed[0];
                            if (transformed[0] > xmax) xmax = transformed[0];
                            if (transformed[1] < ymin) ymin = transformed[1];
                            if (transformed[1] > ymax) ymax = transformed[1];
                        }
                        // Repeats the first vertex to close the ring; Clone keeps it a separate
                        // object.
                        transformedVertices[polygon].Add(transformedVertices[polygon][0].Clone());
                        double xDim = xmax - xmin;
                        double yDim = ymax - ymin;
                        // Zero-width contours are ignored when measuring extents.
                        if (xDim > 0 && xDim < minXDim) minXDim = xDim;
                        if (yDim > 0 && yDim < minYDim) minYDim = yDim;
                        if (xDim > 0 && xDim > maxXDim) maxXDim = xDim;
                        if (yDim > 0 && yDim > maxYDim) maxYDim = yDim;
                    }
                }

                // The surface filter is given unit spacing, so these factors set how many voxels
                // the widest contour spans, keeping it between 200 and 700. A maximum width of 50
                // gives factor 4, and 1000 gives 0.7.
                if (maxXDim < 200) xFactor = 200 / maxXDim;
                if (maxYDim < 200) yFactor = 200 / maxYDim;

                if (maxXDim > 700) xFactor = 700 / maxXDim;
                if (maxYDim > 700) yFactor = 700 / maxYDim;

                int index = 0;
                int shapeIndex = 0;

                foreach (KeyValuePair<double, List<RTStructPolygon>> pair in polygonDict)
                {
                    foreach (RTStructPolygon polygon in pair.Value)
                    {
                        // The cell size includes the repeated closing vertex.
                        polys.InsertNextCell(transformedVertices[polygon].Count);
                        foreach (Vector3 vertex in transformedVertices[polygon])
                        {
                            // z is the layer index rather than the real position; transformBack
                            // restores the real spacing.
                            points.InsertNextPoint(vertex[0] * xFactor, vertex[1] * yFactor, shapeIndex);
                            polys.InsertCellPoint(index);
                            index++;
                        }
                    }
                    // Each rounded Normalpos key is one layer, so z advances once per key.
                    shapeIndex++;
                }

                vtkPolyData polyData = vtkPolyData.New();
                polyData.SetPoints(points);
                polyData.SetPolys(polys);

                vtkVoxelContoursToSurfaceFilter voxelContoursToSurfaceFilter = vtkVoxelContoursToSurfaceFilter.New();
                voxelContoursToSurfaceFilter.SetInputData(polyData);
                voxelContoursToSurfaceFilter.SetSpacing(1, 1, 1);
                voxelContoursToSurfaceFilter.Update();

                double[] bounds = voxelContoursToSurfaceFilter.GetOutput().GetBounds();

                // back
                vtkTransformPolyDataFilter transformer = vtkTransformPolyDataFilter.New();
                // transformer2 undoes the scaling first, then transformer undoes the rotation and
                // centering.
                vtkTransformPolyDataFilter transformer2 = vtkTransformPolyDataFilter.New();

                vtkTransform transform = vtkTransform.New();
                vtkTransform transformBack = vtkTransform.New();

                vtkMatrix4x4 m = vtkMatrix4x4.New();
                // m holds the transpose of matrix: element (r, c) of m takes matrix[c, r].
                m.SetElement(0, 0, matrix[0, 0]);
                m.SetElement(0, 1, matrix[1, 0]);
                m.SetElement(0, 2, matrix[2, 0]);
                m.SetElement(1, 0, matrix[0, 1]);
                m.SetElement(1, 1, matrix[1, 1]);
                m.SetElement(1, 2, matrix[2, 1]);
                m.SetElement(2, 0, matrix[0, 2]);
                m.SetElement(2, 1, matrix[1, 2]);
                m.SetElement(2, 2, matrix[2, 2]);

                // Maps the layer spacing back to the real slice spacing. Layers run in descending
                // Normalpos, so the factor is negative; the caps reach past the end layers.
                double factor = (zMin - zMax) / Math.Max(1, polygonDict.Count - 1);
                // Dividing by the x and y factors returns the contours to their measured size.
                transformBack.Scale(1 / xFactor, 1 / yFactor, factor);

                // With vtkTransform's default pre-multiplication the translation applies first,
                // giving p → m·(p − center). Inverse then yields p → center + m⁻¹·p.
                transform.SetMatrix(m);
                transform.Translate(-center[0], -center[1], -center[2]);
                transform.Inverse();

                transformer2.SetTransform(transformBack);
                transformer2.SetInputConnection(voxelContoursToSurfaceFilter.GetOutputPort());

                transformer.SetTransform(transform);
                transformer.SetInputConnection(transformer2.GetOutputPort());

                vtkCleanPolyData cleanPolyData = vtkCleanPolyData.New();
                cleanPolyData.SetInputConnection(transformer.GetOutputPort());

                vtkFillHolesFilter fillHolesFilter = vtkFillHolesFilter.New();
                fillHolesFilter.SetHoleSize(10000);
                fillHolesFilter.SetInputConnection(cleanPolyData.GetOutputPort());

                // get normals
                vtkPolyDataNormals connectivityNormals = vtkPolyDataNormals.New();
                connectivityNormals.SetInputConnection(fillHolesFilter.GetOutputPort());
                connectivityNormals.AutoOrientNormalsOn();
                connectivityNormals.Update();

                // Released only after the pipeline has fully updated.
                if (!force) Dequeue();

                return connectivityNormals.GetOutput();
            }
            catch { }
            if (!force) Dequeue();
            return null;
        }

        #endregion

        #region struct to contour

        /// <summary>
        /// Emits each stored polygon as a closed polyline in its original coordinates, without
        /// resampling or transforming. Every vertex of every polygon becomes its own point.
        /// </summary>
        public static vtkPolyData StructToContours(RTStruct structure)
        {
            AwaitStart();
            try
            {
                vtkPoints points = vtkPoints.New();
                vtkCellArray lines = vtkCellArray.New();
                // Running point id across all polygons, so ids stay unique in the shared point
                // list.
                int i = 0;

                foreach (RTStructContourSeq conturSeq in structure.ContourSeqs.Values)
                {
                    foreach (RTStructPolygon polygon in conturSeq.Polygons)
                    {
                        vtkPolyLine polyLine = vtkPolyLine.New();
                        vtkIdList vtkIdListPoints = polyLine.GetPointIds();
                        // One extra id closes the loop.
                        vtkIdListPoints.SetNumberOfIds(polygon.Vertecies.Count + 1);

                        // j records the first point id of this polygon for the closing segment.
                        int j = i;
                        for (int n = 0; n < polygon.Vertecies.Count; n++, i++)
                        {
                            points.InsertNextPoint(polygon.Vertecies[n][0], polygon.Vertecies[n][1], polygon.Vertecies[n][2]);
                            vtkIdListPoints.SetId(n, i);
                        }
                        // The last id repeats the polygon's first point, so the line ends where it
                        // began.
                        vtkIdListPoints.SetId(polygon.Vertecies.Count, j);
                        lines.InsertNextCell(polyLine);
                    }
                }

                vtkPolyData polydata = vtkPolyData.New();
                polydata.SetPoints(points);
                polydata.SetLines(lines);
                // Released just before returning the built data.
                Dequeue();
                return polydata;
            }
            catch { }
            Dequeue();
            return null;
        }

        #endregion

        #endregion

        #region Queue handling

        /// <summary>
        /// Removes the head ticket. Each AwaitStart call must be matched by exactly one Dequeue
        /// from the job holding the head, or later waiters never start.
        /// </summary>
        public static void Dequeue()
        {
            lock (ProcessQueue) ProcessQueue.Dequeue();
        }

        /// <summary>
        /// Adds a fresh ticket and blocks the calling thread until that ticket reaches the head of
        /// the queue. It polls every 10 ms and has no timeout.
        /// </summary>
        public static void AwaitStart()
        {
            Guid guid = Guid.NewGuid();

            lock (ProcessQueue) ProcessQueue.Enqueue(guid);
            while (true)
            {
                // The lock is held only for each peek, so other threads can enqueue or dequeue
                // between polls.
                lock (ProcessQueue) if (ProcessQueue.Peek() == guid) return;
                Thread.Sleep(10);
            }
        }
        #endregion
    }
}
