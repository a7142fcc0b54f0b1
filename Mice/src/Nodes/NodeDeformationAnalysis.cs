/*
 * Computes a per-voxel displacement vector image by running the external transformix program on a
 * chain of transform parameter files. Evaluate first clears a per-node work directory. It then
 * writes the voxel points of an optional reference image, limited to an optional mask, and
 * rewrites the parameter chain as numbered files linked through
 * InitialTransformParametersFileName. It queues one job, and Process polls the job list every half
 * second, starting jobs up to a limit, reporting progress and collecting error text. Evaluate then
 * reads either the output point file or a deformation field image into the output and removes the
 * work directory before returning.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility;
using Mice.Utility.MHD;

namespace Mice.Nodes
{
    /// <summary>
    /// Graph node with an optional reference image and mask, a required transformix parameter input
    /// and one vector image output; the constructor fixes its work directory and executable path.
    /// </summary>
    class NodeDeformationAnalysis : Node
    {
        /// <summary>
        /// Upper bound on jobs that Process keeps running at once; the constructor sets it to 4.
        /// </summary>
        private int maxStartedJobs;
        /// <summary>
        /// Scratch folder under the user's application data, named by the node ID so separate nodes
        /// do not share files; it ends with a directory separator.
        /// </summary>
        private string workDirectory;
        private string transformixExe;
        /// <summary>
        /// Jobs polled by Process; Evaluate replaces the list on each run and Process empties it
        /// once every job has finished.
        /// </summary>
        private List<TransformixPointJob> jobs;

        /// <summary>
        /// When true, only the first parameter set is written, with its initial transform replaced
        /// by NoInitialTransform, so the rest of the chain is not used.
        /// </summary>
        bool ignoreIT = false;
        /// <summary>
        /// Setting the value invalidates the node so it is evaluated again.
        /// </summary>
        [DisplayName("Ignore Existing Initial Transform")]
        [Category("Analysis")]
        [Browsable(true)]
        [Description("Ignores the initial transform specified in the parameters file.")]
        public bool IgnoreIT { get { return ignoreIT; } set { ignoreIT = value; Invalidate(); } }

        public NodeDeformationAnalysis()
            : base()
        {
            Name = "Deformation Analysis";
            NodeVersion = "0.2";
            ToolTip = "Uses transformix and will output the movement in each pixel from the input Image Reference (within the Mask if supplied) resulting from the supplied Transformix Parameter input as a Vector Image. This node is especially useful for analyzing deformations resulting from non-rigid image registrations.<b> Input points are specified in the fixed image domain, since the transformation direction is from fixed to moving image.</b><br><br>For more information about elastix and transformix, visit their homepage at http://elastix.isi.uu.nl.";

            AddInputOptional<Image4DFloat>("Image Reference");
            AddInput<TransformixParameter>("Transformix");
            AddInputOptional<Image4DBool>("Mask");

            AddOutput<Image4DVector3>("Deformation");

            maxStartedJobs = 4;
            jobs = new List<TransformixPointJob>();

            // The executable is looked up in External\Elastix beside the running assembly, joined
            // with backslash separators.
            FileInfo info = new System.IO.FileInfo(System.Reflection.Assembly.GetExecutingAssembly().Location);
            string basePath = info.DirectoryName;
            string userPath = Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData);
            workDirectory = System.IO.Path.Combine(userPath, "MICE Toolkit", "transformix", ID.ToString() + System.IO.Path.DirectorySeparatorChar);
            transformixExe = basePath + "\\External\\Elastix\\transformix.exe";

            References.Add("S. Klein, M. Staring, K. Murphy, M.A. Viergever, J.P.W. Pluim, \"elastix: a toolbox for intensity based medical image registration\", IEEE Transactions on Medical Imaging, vol. 29, no. 1, pp. 196 - 205, January 2010.");
            References.Add("D.P. Shamonin, E.E. Bron, B.P.F. Lelieveldt, M. Smits, S. Klein and M. Staring, \"Fast Parallel Image Registration on CPU and GPU for Diagnostic Classification of Alzheimer’s Disease\", Frontiers in Neuroinformatics, vol. 7, no. 50, pp. 1-15, January 2014.");
        }

        public override void Evaluate()
        {
            // Clears files from an earlier run so stale output points or fields are not read.
            DeleteWorkDir();

            bool hasRef = Inputs["Image Reference"].HasConnectedNodes();
            bool hasMask = Inputs["Mask"].HasConnectedNodes();

            // The parameter sets are edited below, so a clone is taken instead of using the
            // connected input's value.
            TransformixParameter transformix = Inputs["Transformix"].GetValue<TransformixParameter>().Clone();
            List<ElastixParameters> tformParams = transformix.TransformParameters;

            Image4DFloat refImage = new Image4DFloat();
            Image4DBool maskImage = new Image4DBool();

            // Defaults to 3D; only a first FixedImageDimension value of "2" in the first parameter
            // set selects 2D, which picks the point file format and whether a z component is
            // parsed.
            bool image3d = true;
            if (tformParams[0].Parameters.ContainsKey("FixedImageDimension"))
            {
                image3d = tformParams[0].Parameters["FixedImageDimension"][0] != "2";
            }

            if (hasRef)
            {
                // Only the reference grid is needed to place the points, so an empty clone is
                // taken.
                refImage = Inputs["Image Reference"].GetValue<Image4DFloat>().CloneEmpty();

                if (hasMask)
                {
                    maskImage = Inputs["Mask"].GetValue<Image4DBool>();

                    // The mask must match the reference's 3D size because its true voxels decide
                    // which points are written.
                    if (!maskImage.IsSizeCompatible3D(refImage))
                        throw new Exception("Mask size is not compatible with reference image.");

                    if (image3d)
                        Image4D.WriteVoxelPointFile3D(refImage, Path.Combine(workDirectory, "points.txt"), workDirectory, maskImage);
                    else
                        Image4D.WriteVoxelPointFile2D(refImage, Path.Combine(workDirectory, "points.txt"), workDirectory, maskImage);
                }
                else
                {
                    if (image3d)
                        Image4D.WriteVoxelPointFile3D(refImage, Path.Combine(workDirectory, "points.txt"), workDirectory);
                    else
                        Image4D.WriteVoxelPointFile2D(refImage, Path.Combine(workDirectory, "points.txt"), workDirectory);
                }
            }

            if (!Aborting)
            {
                // With ignoreIT set, depth below is 0, so this first set is written alone and ends
                // the chain.
                if (ignoreIT)
                    tformParams[0]["InitialTransformParametersFileName"] = new List<string> { "NoInitialTransform" };

                try
                {
                    // Depth counts the initial transforms chained below this one, and each pass
                    // writes one level. Example: depth 2 writes tansformixparameters.txt pointing
                    // to ..._it_0.txt, then ..._it_0.txt pointing to ..._it_1.txt, and
                    // ..._it_1.txt ends the chain with NoInitialTransform.
                    int depth = ignoreIT ? 0 : transformix.Depth();
                    string currentFile = System.IO.Path.Combine(workDirectory, "tansformixparameters.txt");

                    for (int i = 0; i <= depth; i++)
                    {
                        // Re-read on each pass because transformix moves to its InitialTransform
                        // at the end of the pass.
                        tformParams = transformix.TransformParameters;
                        string nextFile = System.IO.Path.Combine(workDirectory, "tansformixparameters_it_" + i.ToString() + ".txt");

                        if (i == depth)
                        {
                            tformParams[0]["InitialTransformParametersFileName"] = new List<string> { "NoInitialTransform" };
                        }
                        else
                        {
                            // The next file's path is written as a quoted string value inside the
                            // parameter file.
                            tformParams[0]["InitialTransformParametersFileName"] = new List<string> { "\"" + nextFile + "\"" };
                        }

                        tformParams[0].WriteTo(currentFile);

                        transformix = transformix.InitialTransform;
                        currentFile = nextFile;
                    }
                }
                catch
                {
                    // Any failure while walking or writing the chain is reported as this single
                    // message.
                    throw new Exception("Could not write parameters file.");
                }

                // With a reference image, transformix transforms the listed points. Without one,
                // it writes a full deformationField.mhd, which is read below. Jobs left by an
                // aborted or failed run are dropped first.
                jobs = new List<TransformixPointJob>();
                if (hasRef)
                    jobs.Add(new TransformixPointJob(System.IO.Path.Combine(workDirectory, "tansformixparameters.txt"), System.IO.Path.Combine(workDirectory, "points.txt"), workDirectory, transformixExe));
                else
                    jobs.Add(new TransformixPointJob(System.IO.Path.Combine(workDirectory, "tansformixparameters.txt"), workDirectory, transformixExe));

                try
                {
                    // False means the run was aborted or a job failed to start; the partial files
                    // are removed and no output is set.
                    if (!Process())
                    {
                        DeleteWorkDir();
                        return;
                    }
                }
                catch (Exception e)
                {
                    DeleteWorkDir();
                    // Only the message is carried over, after the work directory has been removed.
                    throw new Exception(e.Message);
                }
            }
            else
            {
                DeleteWorkDir();
                return;
            }

            Image4DVector3 v = null;

            if (hasRef)
            {
                // Each line of transformix's point output maps to one written point, in the same
                // order as the point file.
                string[] lines = System.IO.File.ReadAllLines(System.IO.Path.Combine(workDirectory, "outputpoints.txt"));

                v = Image4DVector3.CloneEmpty3D(refImage, "Deformation");

                // Without a mask, every voxel was written, so line j fills voxel j.
                if (!hasMask)
                {
                    int j = 0;
                    foreach (string line in lines)
                    {
                        // The vector is taken from the text after the last ';' and the last '['.
                        // Example: a final segment "X = [ 1.5 -0.2 0.3 ]" gives the parts 1.5,
                        // -0.2, 0.3 and "]", and only the first three are parsed. The invariant
                        // culture keeps '.' as the decimal mark.
                        string[] pnt = line.Split(';').Last().Split('[').Last().Trim().Split(' ');
                        v[j] = new Vector3(float.Parse(pnt[0], CultureInfo.InvariantCulture), float.Parse(pnt[1], CultureInfo.InvariantCulture), (image3d ? float.Parse(pnt[2], CultureInfo.InvariantCulture) : 0));
                        j++;
                    }
                }
                else
                {
                    // Line j is matched to the j-th true mask voxel in index order, so the point
                    // file must list masked voxels in that same order. Voxels outside the mask
                    // keep the empty clone's values.
                    int j = 0;
                    for (int i = 0; i < maskImage.Count; i++)
                    {
                        if (maskImage[i])
                        {
                            string[] pnt = lines[j].Split(';').Last().Split('[').Last().Trim().Split(' ');
                            v[i] = new Vector3(float.Parse(pnt[0], CultureInfo.InvariantCulture), float.Parse(pnt[1], CultureInfo.InvariantCulture), (image3d ? float.Parse(pnt[2], CultureInfo.InvariantCulture) : 0));
                            j++;
                        }
                    }
                }
            }
            else
            {
                // Without a reference, the full deformation field written by transformix is read
                // instead.
                Image4D a = MHDParser.Read(Path.Combine(workDirectory, "deformationField.mhd"));
                if (a.GetType() == typeof(Image4DVector3))
                {
                    v = (Image4DVector3)a;
                }
                else if (a.GetType() == typeof(Image4DComplex))
                {
                    // A complex image is taken as a 2D field: the real part becomes x, the
                    // imaginary part becomes y, and z is 0.
                    Image4DComplex c = (Image4DComplex)a;
                    v = Image4DVector3.CloneEmpty(a);

                    for (int i = 0; i < a.Count; i++)
                        v[i] = new Vector3(c[i].Real, c[i].Imaginary, 0);
                }
            }

            // An abort raised while results were being read discards them instead of publishing a
            // partial output.
            if (Aborting)
            {
                DeleteWorkDir();
                return;
            }
            Outputs["Deformation"].SetValue(v);
            DeleteWorkDir();

            SetAllOutputsReady();
        }

        /// <summary>
        /// Deletes the work directory recursively and sleeps 20 ms after each failed attempt, for
        /// example while files are still held open; it throws once five attempts have failed.
        /// </summary>
        private void DeleteWorkDir()
        {
            if (Directory.Exists(workDirectory))
            {
                int attempts = 0;
                bool delete = false;
                while (attempts < 10 && !delete)
                {
                    try
                    {
                        Directory.Delete(workDirectory, true);
                        delete = true;
                    }
                    catch
                    {
                        Thread.Sleep(20);
                        attempts++;
                        if (attempts == 5)
                        {
                            throw new System.Exception("Could not delete work directory");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Polls every job until all have finished. It returns true on success and false on abort
        /// or on a failed start, and it throws if any job update reported failure.
        /// </summary>
        private bool Process()
        {
            int finishedJobsCounter;
            int startedJobsCounter;
            int errors = 0;
            int previousFinished = 0;
            bool allFinished = false;
            string ErrorStr = "";
            // One progress step is counted per finished job.
            SetMaxProgressSteps(jobs.Count);

            finishedJobsCounter = 0;
            while (!allFinished)
            {
                startedJobsCounter = 0;
                foreach (TransformixPointJob job in jobs)
                {
                    if (!job.Update())
                    {
                        errors++;
                        // Error text is kept from the first job that reports messages, starting at
                        // its first line containing "ERROR" and including every line after it.
                        if (job.ErrorMessage.Length > 0 && ErrorStr.Length == 0)
                        {
                            bool errorFound = false;
                            for (int i = 0; i < job.ErrorMessage.Length; i++)
                            {
                                if (!errorFound && job.ErrorMessage[i].Contains("ERROR"))
                                    errorFound = true;

                                if (errorFound)
                                    ErrorStr += "\n" + job.ErrorMessage[i];
                            }
                        }
                    }

                    // The complete flag makes sure each finished job is counted and stepped only
                    // once.
                    if (job.finished && !job.complete)
                    {
                        finishedJobsCounter++;
                        ProgressStep();
                        job.complete = true;
                    }
                    if (job.started)
                        startedJobsCounter++;
                }

                // New jobs start only while some remain unstarted and fewer than maxStartedJobs
                // are running.
                if (finishedJobsCounter + startedJobsCounter < jobs.Count && startedJobsCounter < maxStartedJobs)
                {
                    foreach (TransformixPointJob job in jobs)
                    {
                        if (!job.started && !job.finished)
                        {
                            // A job that cannot start ends the whole run at once with false.
                            if (job.Start())
                                startedJobsCounter++;
                            else
                                return false;
                        }

                        if (startedJobsCounter == maxStartedJobs)
                            break;
                    }
                }

                if (previousFinished < finishedJobsCounter)
                {
                    // The value is a percentage of finished jobs; for example, 1 finished of 1 job
                    // gives 100.
                    SetRunProgress((double)finishedJobsCounter / (double)jobs.Count * 100);
                    previousFinished = finishedJobsCounter;
                }

                if (finishedJobsCounter == jobs.Count)
                {
                    // Emptying the list ends the loop and leaves the abort clean-up below with
                    // nothing to wait on.
                    jobs = new List<TransformixPointJob>();
                    allFinished = true;
                }

                // The half-second pause sets the polling rate for job status, progress and abort
                // checks.
                Thread.Sleep(500);

                // On abort, the method waits until no started job is still running, so the work
                // directory is not removed while transformix is using it.
                if (Aborting)
                {
                    bool cleanUp = false;
                    while (!cleanUp)
                    {
                        cleanUp = true;
                        foreach (TransformixPointJob job in jobs)
                        {
                            job.Update();
                            if (job.started && !job.finished)
                            {
                                cleanUp = false;
                                Thread.Sleep(1);
                            }
                        }
                    }
                    return false;
                }
            }
            // A failed Update at any point during the run makes the whole run throw, with the
            // collected error text appended.
            if (errors > 0)
            {
                throw new Exception(errors.ToString() + " transformix jobs completed abnormally." + ErrorStr);
            }
            return true;
        }
    }
}
