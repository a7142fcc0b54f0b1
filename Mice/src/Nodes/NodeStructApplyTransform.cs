/*
 * Moves RT structure sets through an elastix transform by running the external transformix program
 * on a point file and reading the moved points back. Evaluate writes the points into a per-node
 * work directory and queues one TransformixPointJob. Process then starts and polls that job, and
 * the output file is parsed back onto the same points in the same traversal order used for
 * writing. For non-BSpline transforms, contour vertices are transformed directly and inverted
 * unless FTM is set. For BSpline transforms, the mesh points are moved by the returned
 * displacement and then resliced into contours. The work directory is deleted on success, on abort
 * and when Process throws.
 */
using Mice.Types;
using MathNet.Numerics;
using MathNet.Numerics.Providers.LinearAlgebra;
using Mice;
using Mice.LinearAlgebra;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Threading;
using System.IO;
using System.Reflection;
using Kitware.VTK;

namespace Mice.Nodes
{
   
    class NodeStructApplyTransform : Node
    {

        /// <summary>
        /// Cap on how many jobs Process may have running at once; the constructor sets it to 4.
        /// </summary>
        int maxStartedJobs;
        /// <summary>
        /// Per-node folder under the user's application data, named after the node ID, so that
        /// different nodes do not share files.
        /// </summary>
        string workDirectory;
        string transformixExe;
        /// <summary>
        /// Jobs that Process still has to run. Evaluate replaces this list with a fresh one, and
        /// Process clears it once every job is done.
        /// </summary>
        List<TransformixPointJob> jobs;

        /// <summary>
        /// When false, which is the default, non-BSpline transforms are inverted before use.
        /// BSpline transforms ignore this flag.
        /// </summary>
        bool fTM;
        /// <summary>
        /// Minimum polygon area passed to both reslicing calls; smaller polygons are dropped there.
        /// </summary>
        double minArea = 0.01;

        bool decimate = false;
        /// <summary>
        /// Iteration count passed to Optimize when Decimate is set.
        /// </summary>
        int it = 5; 
        double maxnorm = 0.5;
        Image4D.ImageType iType = Image4D.ImageType.Image;

        [System.ComponentModel.DisplayName("Fixed to Moving"),
        System.ComponentModel.Category("Transform"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("By default this node will transform the structure points from the moving image space to the fixed, set this to perform the transformation from the fixed image space to the moving." +
        " NB: *This setting will only have effect on linear transforms, i.e. translation, rigid and affine transforms, since the inverse of a deformable registration can only be obtained through an optimization." +
        " To perform a moving to fixed deformable structure transform, either first invert the deformation field using the method specified in the elastix manual, or perform the inverse deformable registration.*")]
        public bool FTM
        {
            get { return fTM; }
            set { fTM = value; Invalidate(); }
        }

        // - Deformable Decimation - Min Polygon Area
        [System.ComponentModel.DisplayName("Min Polygon Area (mm2)"),
        System.ComponentModel.Category("Deformable Structure Generation"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The minimum polygon area that will be generated after a deformable transform of the structure set." +
        " Smaller structures will be disregarded.")]
        public double MinArea
        {
            get { return minArea; }
            set { minArea = value; Invalidate(); }
        }

        //--------------------------------------
        //Structure Decimation 
        // true/ false Simplify
        // interger IterationCount
        // Double MaxNorm
        [System.ComponentModel.DisplayName("Decimate Points"),
        System.ComponentModel.Category("Decimation"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("If set the number of points in the result will be reduced.")]
        public bool Decimate
        {
            get { return decimate; }
            set { decimate = value; Invalidate(); }
        }


        [System.ComponentModel.DisplayName("Iterations"),
        System.ComponentModel.Category("Decimation"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("Set the maximum number of iterations for polygon reduction.")]
        public int It
        {
            get { return it; }
            set 
            {
                // Zero and negative values are ignored, so it stays at least 1 and the previous
                // value is kept.
                if (value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }

        [System.ComponentModel.DisplayName("Stopping Criteria"),
        System.ComponentModel.Category("Decimation"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The maximum area the parallelogram can have for a point to be removed in mm<sup>2</sup>. See [Reduce](8f215d5e2567e3a4).")]
        public double MaxNorm
        {
            get { return maxnorm; }
            set { maxnorm = value; Invalidate(); }
        }

        //--------------------------------------
        // Reference Image usage
        [System.ComponentModel.DisplayName("Image Type"),
        System.ComponentModel.Category("Reference Image"),
        System.ComponentModel.Browsable(true),
        System.ComponentModel.Description("The type of image to get information from.")]
        public Image4D.ImageType IType
        {
            get
            {
                return iType;
            }
            // Changing the type rebuilds the inputs, so the Reference port accepts the matching
            // Image4D subtype.
            set
            {
                iType = value;
                Invalidate();
                UpdateIOs();
            }
        }

        /// <summary>
        /// Sets up the ports and fixes the transformix path relative to the folder of the running
        /// assembly, in an External\Elastix subfolder.
        /// </summary>
        public NodeStructApplyTransform()
            : base()
        {
            this.Name = "Transform";
            ToolTip = "Transforms structures with the connected transformix.";

            // UpdateIOs removes and re-adds inputs only, so calling it here before AddOutput
            // leaves the Structure output untouched.
            UpdateIOs();
        
            AddOutput<RTStructCollection>("Structure");

            this.NodeVersion = "1.0";
            maxStartedJobs = 4;

            jobs = new List<TransformixPointJob>();
            FileInfo file = new FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            var executablePath = file.DirectoryName;

            workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MICE Toolkit", "transformix", ID + Path.DirectorySeparatorChar);
            // Built with literal backslashes rather than Path.Combine, so it assumes Windows path
            // separators.
            transformixExe = executablePath + "\\External\\Elastix\\transformix.exe";

            this.References.Add("S. Klein, M. Staring, K. Murphy, M.A. Viergever, J.P.W. Pluim, \"elastix: a toolbox for intensity based medical image registration\", IEEE Transactions on Medical Imaging, vol. 29, no. 1"+
            ", pp. 196 - 205, January 2010.");
            this.References.Add("D.P. Shamonin, E.E. Bron, B.P.F. Lelieveldt, M. Smits, S. Klein and M. Staring, \"Fast Parallel Image Registration on CPU and GPU for Diagnostic Classification of Alzheimer’s Disease\""+
            ", Frontiers in Neuroinformatics, vol. 7, no. 50, pp. 1-15, January 2014.");
            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }


        /// <summary>
        /// Rebuilds every input from scratch: Transform and Structure are required, and Reference
        /// is optional with a type chosen by IType.
        /// </summary>
        private void UpdateIOs()
        {
            RemoveInputs();
            AddInput<TransformixParameter>("Transform");
            AddInput<RTStructCollection>("Structure");
            switch (IType)
            {
                case Image4D.ImageType.Mask: AddInputOptional<Image4DBool>("Reference"); break;
                case Image4D.ImageType.Image: AddInputOptional<Image4DFloat>("Reference"); break;
                case Image4D.ImageType.Complex: AddInputOptional<Image4DComplex>("Reference"); break;
                case Image4D.ImageType.Vector: AddInputOptional<Image4DVector3>("Reference"); break;
            }
            AddFieldInputs();
        }



        /// <summary>
        /// Serializes the structure points, runs transformix on them through Process, and writes
        /// the results back. It then rebuilds contours by projecting them, decimating them or
        /// reslicing them, depending on the transform type and settings.
        /// </summary>
        public override void Evaluate()
        {
            // Clears files left by an earlier run, so that a stale outputpoints.txt can never be
            // read as this run's result.
            DeleteWorkDir();
            Directory.CreateDirectory(workDirectory);

            RTStructCollection point = Inputs["Structure"].GetValue<RTStructCollection>().Clone();

            TransformixParameter tParam = Inputs["Transform"].GetValue<TransformixParameter>().Clone();
            // The transform kind is decided from the first value of the "Transform" entry in the
            // first parameter set only.
            bool bspline = tParam.TransformParameters[0]["Transform"][0].Contains("BSpline") ? true : false;
            bool hasReference = Inputs["Reference"].HasConnectedNodes();
            // Non-BSpline transforms are inverted unless FTM is set; BSpline transforms are never
            // inverted.
            if (!fTM && (!bspline))
                tParam.Invert();

            string PointFile = Path.Combine(workDirectory, "points.txt");

            // Create transormix input file

            List<string> lit = new List<string>();
            int count = 0;
            string point_str = "";
            // Linear case: every contour vertex is written in structure, sequence, polygon and
            // vertex order. The read-back loop below must walk the same order, because results are
            // matched by line position.
            if (!bspline)
            {
                foreach (RTStruct structure in point.RTStructs)
                    foreach (RTStructContourSeq con in structure.ContourSeqs.Values)
                        foreach (RTStructPolygon struc in con.Polygons)
                            foreach (var v in struc.Vertecies)
                            {

                                // InvariantCulture keeps '.' as the decimal separator, so
                                // transformix can read the numbers whatever the system locale is.
                                point_str = v[0].ToString(CultureInfo.InvariantCulture)+" "+v[1].ToString(CultureInfo.InvariantCulture) + " " + v[2].ToString(CultureInfo.InvariantCulture);
                                lit.Add(point_str);
                                count++;

                            }
            }
            else
            {
                // BSpline case: the points come from each structure's mesh rather than from its
                // contour vertices. A structure whose mesh is still null after CalculateMesh
                // contributes no points.
                foreach (RTStruct structure in point.RTStructs)
                {
                    if (structure.Mesh == null)
                        structure.CalculateMesh();
                    if (structure.Mesh != null)
                    {
                        vtkPoints vertices = ((vtkPointSet)structure.Mesh).GetPoints();
                        if (vertices != null)
                        {
                            double[] pointcoordinates = new double[3];
                            for (int i = 0; i < vertices.GetNumberOfPoints(); i++)
                            {
                                pointcoordinates = vertices.GetPoint(i);
                                point_str = pointcoordinates[0].ToString(CultureInfo.InvariantCulture) + " " + pointcoordinates[1].ToString(CultureInfo.InvariantCulture) + " " + pointcoordinates[2].ToString(CultureInfo.InvariantCulture);
                                lit.Add(point_str);
                                count++;
                            }
                        }
                    }

                }
            }
            
            if (Aborting) { DeleteWorkDir(); return; }
            Log("Transforming " + count.ToString() + " points.");
            // The two inserts at index 0 put "point" on the first line and the count on the
            // second. For example, two vertices give "point", "2", "x y z", "x y z".
            lit.Insert(0, count.ToString());
            lit.Insert(0, "point");
            File.WriteAllLines(PointFile, lit.ToArray());
            // The parameter file name is passed to the job below with the same spelling, and the
            // two must match.
            tParam.TransformParameters[0].WriteTo(Path.Combine(workDirectory, "tansformixparameters.txt"));
            // Jobs left by an aborted or failed run are dropped, so only this run's job is started.
            jobs = new List<TransformixPointJob>();
            jobs.Add(new TransformixPointJob(Path.Combine(workDirectory, "tansformixparameters.txt"), Path.Combine(workDirectory, "points.txt"), workDirectory, transformixExe));

            if (Aborting) { DeleteWorkDir(); return; }

            // Process returns false on abort or when a job fails to start. In the abort case the
            // check below returns early; otherwise the missing output file raises the error.
            try { Process(); }
            catch (Exception e) { DeleteWorkDir(); throw new Exception(e.Message); }
            if (Aborting) { DeleteWorkDir(); return; }

            if (!File.Exists(Path.Combine(workDirectory, "outputpoints.txt")))
                throw new Exception("Failed to read output from transformix.");

            string[] output = File.ReadAllLines(Path.Combine(workDirectory, "outputpoints.txt"));

            Log("Building structures.");
            int at = 0;
            // Results are consumed sequentially through at, in the same nested order used when
            // writing the point file.
            if (!bspline)
            {
                foreach (RTStruct structure in point.RTStructs)
                {
                    foreach (RTStructContourSeq con in structure.ContourSeqs.Values)
                    {
                        foreach (RTStructPolygon struc in con.Polygons)
                        {
                            if (Aborting)
                                return;
                            foreach (var v in struc.Vertecies)
                            {
                                // Field 4 of each semicolon-separated output line is read as the
                                // transformed point. Only the text after the last '[' is parsed,
                                // with the invariant culture.
                                string[] q = output[at].Split(';')[4].Split('[').Last().Trim().Split(' ');
                                v.SetValue(double.Parse(q[0], CultureInfo.InvariantCulture), double.Parse(q[1], CultureInfo.InvariantCulture), double.Parse(q[2], CultureInfo.InvariantCulture));
                                at += 1;
                            }
                            // Without decimation each polygon is projected at once. With
                            // decimation the whole structure is optimized after all of its
                            // polygons have been moved.
                            if (!Decimate)
                            {
                                struc.CalculateProjection();
                            }
                        }
                    }
                    if (Decimate)
                        structure.Optimize(maxnorm, it);
                    // Runs on every structure after its points change, whether or not decimation
                    // was applied.
                    structure.Initialize();
                }

                // With a reference image connected, the linear result is resliced onto that
                // image's grid, and polygons smaller than minArea are dropped.
                if (hasReference)
                {
                    Image4D refImage = Inputs["Reference"].GetValue<Image4D>();
                    point.ReSliceToReference(refImage, minArea, this);
                }

            }
            else
            {
                foreach (RTStruct structure in point.RTStructs)
                {
                    if (structure.Mesh == null)
                        structure.CalculateMesh();
                    if (structure.Mesh != null)
                    {
                        vtkPoints vertices = ((vtkPointSet)structure.Mesh).GetPoints();
                        if (vertices != null)
                        {
                            for (int i = 0; i < vertices.GetNumberOfPoints(); i++)
                            {
                                // For BSpline, field 5 of the line is read and added to the
                                // original mesh point. For example, point (10, 20, 30) with output
                                // "[ 1.5 -2 0 ]" becomes (11.5, 18, 30).
                                string[] outputPoint = output[at].Split(';')[5].Split('[').Last().Trim().Split(' ');
                                Vector3 point_to_transform = (Vector3)vertices.GetPoint(i);
                                Vector3 transform_result = new Vector3(double.Parse(outputPoint[0], CultureInfo.InvariantCulture), double.Parse(outputPoint[1], CultureInfo.InvariantCulture), double.Parse(outputPoint[2], CultureInfo.InvariantCulture));
                                point_to_transform += transform_result;
                                vertices.SetPoint(i, point_to_transform[0], point_to_transform[1], point_to_transform[2]);
                                at += 1;
                            }
                        }
                    }
                }
                if (Aborting) { DeleteWorkDir(); return; }

                // The default reslicing grid comes from the transform's own origin, spacing, size
                // and direction. Direction elements 6–8 form the slice normal used by ReSlice.
                Vector3 origin = (Vector3)tParam.TransformParameters[0].GetOrigin();
                Vector3 spacing = (Vector3)tParam.TransformParameters[0].GetSpacing();
                double[] directions = tParam.TransformParameters[0].GetDirection();
                Vector3 dirZ = new Vector3(directions[6], directions[7], directions[8]);
                int[] size = tParam.TransformParameters[0].GetSize();

                // A connected reference image replaces all four grid values, so the contours
                // follow its geometry instead.
                if (hasReference)
                {
                    Image4D refImage = Inputs["Reference"].GetValue<Image4D>();
                    origin = refImage.Position;
                    spacing = refImage.VoxelSize;
                    dirZ = refImage.DirectionZ;
                    size = refImage.Size;
                }

                if (Aborting) { DeleteWorkDir(); return; }
                // Turns the moved mesh back into contours on the chosen grid, dropping polygons
                // below minArea. Decimation, if enabled, runs on the resliced result.
                point.ReSlice(origin, spacing, dirZ, size, minArea, this);
                if (Aborting) { DeleteWorkDir(); return; }
                if (Decimate)
                    point.Optimize(maxnorm, it);
            }
            if (Aborting) { DeleteWorkDir(); return; }

            Outputs["Structure"].SetValue(point);
            DeleteWorkDir();
            SetAllOutputsReady();
        }



        /// <summary>
        /// Retries deletion with 20 ms pauses, because files may still be held briefly after
        /// transformix exits. The loop allows 10 tries, but the throw at the fifth failure ends it,
        /// so at most five attempts are made.
        /// </summary>
        private void DeleteWorkDir()
        {
            if (Directory.Exists(workDirectory))
            {
                int n = 0;
                bool done = false;
                while (n < 10 && !done)
                {
                    try
                    {
                        Directory.Delete(workDirectory, true); done = true;
                    }
                    catch
                    {
                        Thread.Sleep(20); n++; if (n == 5) throw new Exception("Could not delete work directory");
                    }
                }
            }
        }

        /// <summary>
        /// Polls the job list every 500 ms. Each pass updates every job, counts finished jobs once
        /// by marking them complete, and starts waiting jobs up to maxStartedJobs. It returns true
        /// only after all jobs are done with no failures. It returns false at once if a job fails
        /// to start, or after an abort once no started job is still running.
        /// </summary>
        private bool Process()
        {
            int done = 0;
            int started = 0;
            int failed = 0;
            int finished = 0;
            bool complete = false;
            string errorMesage = "";
            while (!complete)
            {
                started = 0;
                foreach (TransformixPointJob pj in jobs)
                {
                    if (!pj.Update())
                    {
                        failed++;
                        // Only the first error text found is kept: the lines from the first one
                        // containing "ERROR" to the end are appended.
                        if (pj.ErrorMessage.Length > 0 && errorMesage.Length==0)
                        {
                            bool add = false;
                            for (int s = 0; s < pj.ErrorMessage.Length; s++)
                            {
                                if (!add && pj.ErrorMessage[s].Contains("ERROR"))
                                {
                                    add = true;
                                }
                                if (add)
                                {
                                    errorMesage = errorMesage + "\n" + pj.ErrorMessage[s];
                                }
                            }
                            
                        }   
                    }
                    // complete marks a finished job as counted, so done never counts the same job
                    // twice across passes.
                    if (pj.finished && !pj.complete)
                    {
                        done++;
                        pj.complete = true;
                    }
                    if (pj.started) started++;
                }

                // Jobs are started only while some are neither done nor running and fewer than
                // maxStartedJobs are running.
                if ((done + started) < jobs.Count && started < maxStartedJobs)
                {
                    foreach (TransformixPointJob pj in jobs)
                    {
                        if (!pj.started && !pj.finished)
                        {
                            if (pj.Start()) started++;
                            else return false;
                        }
                        if (started == maxStartedJobs)
                            break;
                    }
                }
                if (finished < done) finished = done;
                // Clearing jobs here also makes the abort wait below finish at once, since it has
                // no jobs to wait for.
                if (done == jobs.Count)
                {
                    jobs = new List<TransformixPointJob>();
                    complete = true;
                }
                Thread.Sleep(500);
                // On abort it keeps updating the jobs until none is started and unfinished, so
                // that the caller's DeleteWorkDir is not racing a running transformix.
                if (Aborting)
                {
                    bool live = false;
                    while (!live)
                    {
                        live = true;
                        foreach (TransformixPointJob pj in jobs)
                        {
                            pj.Update();
                            if (pj.started && !pj.finished)
                            {
                                live = false;

                                Thread.Sleep(1);
                            }
                        }
                    }
                    return false;
                }
            }
            // Failures are reported only after every job is done. The exception message includes
            // the captured transformix error lines.
            if(failed>0)
            {
                throw new Exception(failed.ToString()+" transformix jobs completed abnormally."+errorMesage);
            }
            return true;
        }
    }
}
