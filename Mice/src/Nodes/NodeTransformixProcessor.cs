/*
 * Resamples each input image through a chain of transformix parameter sets by running the external
 * transformix program once per image frame. Evaluate writes every frame as its own 3D MHD file
 * into a work folder named after the node ID. It then writes the parameter files, each naming the
 * next one as its initial transform, and builds one TransformixJob per frame. Process keeps a few
 * jobs running at a time until all have exited, after which the result.mhd files are read back and
 * stacked into one output image per input. The work folder is deleted before the run, on abort or
 * failure, and after the outputs are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Complex = System.Numerics.Complex;
using Mice.Types;
using Mice.Utility.MHD;
using Mice.Utility.ITK;
using System.IO;
using System.Diagnostics;
using System.Reflection;
using System.Globalization;
using System.Threading;

namespace Mice.Nodes
{
    /// <summary>
    /// Wraps one transformix run on one image file. Start launches the process, and Update, polled
    /// repeatedly, detects the exit and checks transformix.log. The flags move from unstarted to
    /// started, then to finished with started cleared.
    /// </summary>
    internal class TransformixJob : IDisposable
    {
        /// <summary>
        /// Set only by Update, once the process has exited. Never reset, so a job can run at most
        /// once.
        /// </summary>
        public bool finished = false;
        /// <summary>
        /// True from Start until Update sees the exit; Process counts jobs with this flag as
        /// currently running.
        /// </summary>
        public bool started = false;
        /// <summary>
        /// Not touched inside the job; Process sets it after counting the finished job toward
        /// progress, so each job advances progress only once.
        /// </summary>
        public bool complete = false;
        private Process pProcess;
        /// <summary>
        /// Filled with every line of transformix.log when the log shows no success line; stays null
        /// when the log is missing or too short.
        /// </summary>
        public string[] ErrorMessage;
        private string outDir;
        private string parameters;

        public TransformixJob(string transformixFile, string image, string outDirectory, string transformixExe)
        {
            // The thread count is the machine's processor count and paths are quoted so that
            // spaces in the work folder survive on the command line. transformix runs in the
            // output folder, given as ".": off Windows it escapes a space in an -out path with a
            // backslash and then finds no such folder.
            parameters = "-threads " + Environment.ProcessorCount.ToString() + " -in \"" + image + "\"";
            parameters += " -tp \"" + transformixFile + "\"";
            parameters += " -out .";
            pProcess = new Process();
            pProcess.StartInfo.FileName = transformixExe;
            pProcess.StartInfo.Arguments = parameters;
            // Running inside the output folder puts transformix.log and the result files in
            // outDirectory, which Update and Evaluate later read.
            pProcess.StartInfo.WorkingDirectory = outDirectory;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            // Kept so Update can locate transformix.log after the process has been disposed.
            outDir = outDirectory;
        }

        /// <summary>
        /// Disposes the transformix process.
        /// </summary>
        public void Dispose()
        {
            pProcess.Dispose();
        }

        /// <summary>
        /// Launches the process only from the unstarted, unfinished state, so repeated calls never
        /// start it twice. Returns true on every path.
        /// </summary>
        public bool Start()
        {
            if (!this.started & !this.finished)
            {
                int attempts = 0;
                bool success = false;
                this.pProcess.Start();
                // Lowering the priority is retried up to 50 times with 5 ms pauses, about 250 ms
                // in all, because setting PriorityClass can throw. If every attempt fails the job
                // still counts as started and runs at its default priority.
                while(!success & attempts < 50)
                {
                    try
                    {
                        pProcess.PriorityClass = ProcessPriorityClass.Idle;
                        success = true;
                    }
                    catch(Exception e)
                    {
                        Thread.Sleep(5);
                        attempts++;
                    }
                }
                this.started = true;
            }
            return true;
        }

        /// <summary>
        /// Marks the job finished when the process has exited and returns false if the run reported errors.
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Acts only in the poll where a started job is first seen to have exited. In every
            // other state it returns true, so running or unstarted jobs never report an error.
            if (this.started && !this.finished && this.pProcess.HasExited)
            {
                this.pProcess.WaitForExit();
                this.finished = true;
                // Clearing started removes the job from Process's count of running jobs, freeing a
                // slot for another.
                this.started = false;
                this.pProcess.Dispose();
                try
                {
                    // Success means the second-to-last log line starts with "Total"; for a 10-line
                    // log that is ElementAt(8). A missing log, or one with fewer than two lines,
                    // throws into the catch and returns false with ErrorMessage left null.
                    IEnumerable<string> logFile = System.IO.File.ReadLines(Path.Combine(outDir, "transformix.log"));
                    if (!logFile.ElementAt(logFile.Count() - 2).StartsWith("Total"))
                    {
                        ErrorMessage = logFile.ToArray<string>();
                        return false;
                    }
                }
                catch (Exception e) { return false; }
            }
            return true;
        }

    }

    /// <summary>
    /// Same lifecycle and log check as TransformixJob, but transformix is given a -def argument
    /// instead of an -in image.
    /// </summary>
    internal class TransformixPointJob : IDisposable
    {
        public bool finished = false;
        public bool started = false;
        public bool complete = false;
        private Process pProcess;
        public string[] ErrorMessage;
        private string outDir;
        private string parameters;

        public TransformixPointJob(string transformixFile, string pointFile, string outDirectory, string transformixExe)
        {
            // The point file path is quoted, like the image path in TransformixJob, so spaces
            // survive on the command line.
            parameters = "-threads " + Environment.ProcessorCount.ToString() + " -def \"" + pointFile + "\"";
            parameters += " -tp \"" + transformixFile + "\"";
            // The output folder is the working directory, as in TransformixJob.
            parameters += " -out .";
            pProcess = new Process();
            pProcess.StartInfo.FileName = transformixExe;
            pProcess.StartInfo.Arguments = parameters;
            pProcess.StartInfo.WorkingDirectory = outDirectory;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            outDir = outDirectory;
        }

        /// <summary>
        /// Passes "-def all" in place of a point file; the rest of the setup matches the other
        /// constructor.
        /// </summary>
        public TransformixPointJob(string transformixFile, string outDirectory, string transformixExe)
        {
            parameters = "-threads " + Environment.ProcessorCount.ToString() + " -def all";
            parameters += " -tp \"" + transformixFile + "\"";
            parameters += " -out .";
            pProcess = new Process();
            pProcess.StartInfo.FileName = transformixExe;
            pProcess.StartInfo.Arguments = parameters;
            pProcess.StartInfo.WorkingDirectory = outDirectory;
            pProcess.StartInfo.CreateNoWindow = true;
            pProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            outDir = outDirectory;
        }

        /// <summary>
        /// Disposes the transformix process.
        /// </summary>
        public void Dispose()
        {
            pProcess.Dispose();
        }

        /// <summary>
        /// Same single launch and priority retry as TransformixJob.Start.
        /// </summary>
        public bool Start()
        {
            if (!this.started & !this.finished)
            {
                int attempts = 0;
                bool success = false;
                this.pProcess.Start();
                while (!success & attempts < 50)
                {
                    try
                    {
                        pProcess.PriorityClass = ProcessPriorityClass.Idle;
                        success = true;
                    }
                    catch (Exception e)
                    {
                        Thread.Sleep(5);
                        attempts++;
                    }
                }
                this.started = true;
            }
            return true;
        }

        /// <summary>
        /// Marks the job finished when the process has exited and returns false if the run reported errors.
        /// </summary>
        /// <returns></returns>
        public bool Update()
        {
            // Same exit detection and "Total" log check as TransformixJob.Update.
            if (this.started && !this.finished && this.pProcess.HasExited)
            {
                this.pProcess.WaitForExit();
                this.finished = true;
                this.started = false;
                this.pProcess.Dispose();

                try
                {
                    IEnumerable<string> logFile = System.IO.File.ReadLines(Path.Combine(outDir, "transformix.log"));
                    if (!logFile.ElementAt(logFile.Count() - 2).StartsWith("Total"))
                    {
                        ErrorMessage = logFile.ToArray<string>();
                        return false;
                    }
                }
                catch (Exception e) { return false; }
            }
            return true;
        }

    }

    /// <summary>
    /// Inputs are Transformix 1..NumTransforms, an optional Resample Reference and Image
    /// 1..NumImages, with one Out output per image. Evaluate chains the transforms so that
    /// Transformix 1 is applied first and Transformix NumTransforms last.
    /// </summary>
    internal class NodeTransformixProcessor : Node
    {

        // Parameters
        private bool ignoreIT = false;
        /// <summary>
        /// When true, the top level of each transform input takes its Size, Origin, Spacing and
        /// Direction from the Resample Reference image.
        /// </summary>
        private bool useRR = false;
        /// <summary>
        /// Selects one parameter set per frame instead of set 0 for every frame; see job creation
        /// in Evaluate.
        /// </summary>
        private bool pft = false;
        /// <summary>
        /// When true, ApplyCustomSettings writes FIO and DPV into every parameter set before it is
        /// saved.
        /// </summary>
        private bool useCS = false;
        private float dpv = 0;
        /// <summary>
        /// Written as FinalBSplineInterpolationOrder only when UseCS is set.
        /// </summary>
        private int fio = 3;

        // Class variables
        private int maxStartedJobs = 4;
        /// <summary>
        /// Count of numbered Image inputs and Out outputs; the setters keep it at 1 or more.
        /// </summary>
        private int numImages = 1;
        private int numTransforms = 1;
        /// <summary>
        /// Unique per node through its ID and ends with a directory separator. Evaluate deletes the
        /// whole folder, so nothing else may be kept there.
        /// </summary>
        private string workDirectory;
        /// <summary>
        /// Resolved relative to the folder holding this assembly.
        /// </summary>
        private string transformixExe;

        /// <summary>
        /// Replaced at each Evaluate, then emptied by Process once every job has finished.
        /// </summary>
        private List<TransformixJob> jobs = new List<TransformixJob>();

        /// <summary>
        /// Get/Set the variable indicating that the number of images to be transformed.
        /// </summary>
        [System.ComponentModel.DisplayName("Number of Moving Images")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of images to be transformed.")]
        public int NumImages
        {
            get { return this.numImages; }
            set
            {
                // Zero or negative values are ignored without notice. Accepted values rebuild all
                // inputs and outputs.
                if (value > 0)
                {
                    this.numImages = value;
                    UpdateIO();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// Get/Set the variable indicating that the number of transforms to be applied.
        /// </summary>
        [System.ComponentModel.DisplayName("Number of Transforms")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the number of transforms applied starting from Transformix 1.")]
        public int NumTransforms
        {
            get { return this.numTransforms; }
            set
            {
                // Zero or negative values are ignored. Accepted values rebuild the numbered
                // Transformix inputs.
                if (value > 0)
                {
                    this.numTransforms = value;
                    UpdateIO();
                    this.Invalidate();
                }
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Ignore Existing Initial Transform")]
        [System.ComponentModel.Category("Transformix")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Ignores the initial transform specified in the parameters file.")]
        public bool IgnoreIT
        {
            get { return this.ignoreIT; }

            set
            {
                // When set, Evaluate writes only the top level of each transform input and does
                // not follow its InitialTransform chain.
                this.ignoreIT = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Use Resample Reference")]
        [System.ComponentModel.Category("Input")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Resample the output data to a different coordinate system than supplied in the Transformix Parameter file.")]
        public bool UseRR
        {
            get { return this.useRR; }

            set
            {
                // Rebuilds the inputs so that the Resample Reference input appears or disappears
                // with this flag.
                this.useRR = value;
                UpdateIO();
                this.Invalidate();
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Per Frame Transform")]
        [System.ComponentModel.Category("Time Series Registration")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("If set the node will use one transformix per frame if available, by default only the first transformix frame will be used. If there is not enough transformix frames to match the moving data the last transformix will be used for the last frames.")]
        public bool PFT
        {
            get { return this.pft; }

            set
            {
                // Read only when the jobs are created in Evaluate.
                this.pft = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Use Custom Settings")]
        [System.ComponentModel.Category("Custom Settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Select to apply custom settings to the transform.")]
        public bool UseCS
        {
            get { return this.useCS; }

            set
            {
                // Read when the parameter files are written.
                this.useCS = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Default Pixel Value")]
        [System.ComponentModel.Category("Custom Settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the default pixel value.")]
        public float DPV
        {
            get
            {
                return this.dpv;
            }

            set
            {
                // Formatted with the invariant culture in ApplyCustomSettings.
                this.dpv = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// The settigns data type.
        /// </summary>
        [System.ComponentModel.DisplayName("Final B-Spline Interpolation Order")]
        [System.ComponentModel.Category("Custom Settings")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Set the order of the b-spline interpolation of the image.")]
        public int FIO
        {
            get
            {
                return this.fio;
            }

            set
            {
                // Negative orders are ignored and the previous value is kept.
                if (value >= 0)
                {
                    this.fio = value;
                    this.Invalidate();
                }
            }
        }


        public NodeTransformixProcessor()
            : base()
        {
            Name = "Transformix";
            NodeVersion = "0.2";
            this.ToolTip = "Uses Transformix to transform the input image(s) according to the parameters supplied in the Transformix Parameters data type input.<br><br>For more information about elastix and transformix, visit their homepage at http://elastix.isi.uu.nl.";
            this.References.Add("S. Klein, M. Staring, K. Murphy, M.A. Viergever, J.P.W. Pluim, \"elastix: a toolbox for intensity based medical image registration\", IEEE Transactions on Medical Imaging, vol. 29, no. 1, pp. 196 - 205, January 2010.");
            this.References.Add("D.P. Shamonin, E.E. Bron, B.P.F. Lelieveldt, M. Smits, S. Klein and M. Staring, \"Fast Parallel Image Registration on CPU and GPU for Diagnostic Classification of Alzheimer’s Disease\", Frontiers in Neuroinformatics, vol. 7, no. 50, pp. 1-15, January 2014.");
            this.Redraw();

            // Get work folder and transformix executable and add to input
            FileInfo file = new FileInfo(Assembly.GetExecutingAssembly().Location);
            string executable_location = file.DirectoryName;
            // The node ID keeps two Transformix nodes from sharing, and deleting, one another's
            // files.
            workDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "MICE Toolkit", "transformix", this.ID.ToString()+Path.DirectorySeparatorChar);
            transformixExe = executable_location + @"\External\Elastix\transformix.exe";

            this.UpdateIO();
        }


        /// <summary>
        /// Rebuild node inputs
        /// </summary>
        private void UpdateIO()
        {
            // Inputs are rebuilt before outputs; each step clears its old list first.
            this.BuildInputs();
            this.BuildOutputs();
        }

        /// <summary>
        /// Builds input interface.
        /// </summary>
        private void BuildInputs()
        {
            // Create new input-list and add field inputs.
            this.RemoveInputs();
            this.Inputs.Clear();

            // Transformix inputs come first, so they sit above the optional reference and the
            // images.
            for (int i = 1; i <= this.NumTransforms; i++)
            {
                this.AddNumberedInput<TransformixParameter>("Transformix", i);
            }
            if (this.useRR == true)
            {
                this.AddInput<Image4DFloat>("Resample Reference");
            }
            for (int i = 1; i <= this.NumImages; i++)
            {
                this.AddNumberedInput<Image4DFloat>("Image", i);
            }
            this.AddFieldInputs();

            this.Redraw();
        }

        /// <summary>
        /// Builds buildOutputs for nodeIO
        /// </summary>
        private void BuildOutputs()
        {
            this.RemoveOutputs();
            this.Outputs.Clear();

            for (int i = 1; i <= this.NumImages; i++)
            {
                this.AddNumberedOutput<Image4DFloat>("Out", i);
            }

            this.Redraw();
        }

        /// <summary>
        /// Is called by MICE to run the node.
        /// </summary>
        public override void Evaluate()
        {
            // Clears leftovers of an earlier or aborted run, so stale result.mhd files cannot be
            // read back.
            DeleteWorkDir();

            // Stays empty unless UseRR is set, and is only read under that flag.
            Image4DFloat resampleImage = new Image4DFloat();
            // Get the resample image (empty if none is supplied)
            if (useRR)
            {
                resampleImage = this.Inputs["Resample Reference"].GetValue<Image4DFloat>();
            }

            // Get input images
            List<Image4DFloat> movingImages = new List<Image4DFloat>();
            for (int i = 0; i < numImages; i++)
            {
                movingImages.Add(this.GetNumberedInput("Image", i+1).GetValue<Image4DFloat>());
            }

            // Make working directory
            for (int i = 0; i < numImages; i++)
            {
                Image4DFloat movingImage = this.GetNumberedInput("Image", i+1).GetValue<Image4DFloat>();
                for (int j = 0; j < movingImage.SizeT; j++)
                {
                    // Each frame becomes its own 3D file in a folder named by image and frame
                    // index; for example, image 2, frame 0 goes to m1t0/image.mhd.
                    string imageFolder = Path.Combine(workDirectory, "m" + i.ToString() + "t" + j.ToString(), "image.mhd");
                    MHDParser.Write(movingImage.Clone3D(j), imageFolder, false, false);
                    imageFolder = Path.Combine(workDirectory, "m" + i.ToString() + "t" + j.ToString() + "out", "image.mhd");
                    if (!Directory.Exists(imageFolder))
                    {
                        // Also creates the m{i}t{j}out folder, which later serves as that job's
                        // working and output directory.
                        Directory.CreateDirectory(imageFolder);
                    }
                }
            }

            // Export and build Transformix parameters
            List<ElastixParameters> transformixParameters = new List<ElastixParameters>();
            // Value given to the innermost level of Transformix 1, which ends the chain.
            List<string> lastTransirmixFile = new List<string> { "NoInitialTransform" };
            int depth = 0;
            int fileCounter = 0;
            // Levels are written outermost first. Example: Transformix 2 with one initial
            // transform and Transformix 1 without, one set each. File 0_0 (Transformix 2) chains
            // to 1_0 (its initial transform), 1_0 chains to 2_0 (Transformix 1), and 2_0 gets
            // NoInitialTransform. The jobs use 0_0.
            for(int j=this.numTransforms;j>=1;j--)
            {
                // Edits below go to the object returned by Clone, which is then walked down
                // through InitialTransform.
                TransformixParameter transform = this.GetNumberedInput("Transformix", j).GetValue<TransformixParameter>().Clone();
                int transformDepth = transform.Depth();
                if(ignoreIT)
                {
                    transformDepth = 0;
                }
                // k runs over depth+1 levels: the transform itself, then each nested
                // InitialTransform in turn.
                for (int k=0; k<=transformDepth; k++)
                {
                    transformixParameters = transform.TransformParameters;
                    if(this.UseCS)
                    {
                        this.ApplyCustomSettings(transformixParameters);
                    }
                    // Only level 0 of each transform input gets the reference geometry. The format
                    // allows up to 12 decimals and the invariant culture keeps a dot as the
                    // decimal mark.
                    if(k==0 & useRR)
                    {
                        foreach(ElastixParameters item in transformixParameters)
                        {
                            item.Parameters["Size"] = new List<string> 
                            { 
                                resampleImage.SizeX.ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.SizeY.ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.SizeZ.ToString("0.############", CultureInfo.InvariantCulture)
                            };
                            item.Parameters["Origin"] = new List<string> 
                            { 
                                resampleImage.Position[0].ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.Position[1].ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.Position[2].ToString("0.############", CultureInfo.InvariantCulture)
                            };
                            item.Parameters["Spacing"] = new List<string> 
                            { 
                                resampleImage.VoxelSizeX.ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.VoxelSizeY.ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.VoxelSizeZ.ToString("0.############", CultureInfo.InvariantCulture)
                            };
                            // Direction lists the orientation matrix one column at a time: [0,0],
                            // [1,0], [2,0], then the second and third columns.
                            item.Parameters["Direction"] = new List<string> 
                            { 
                                resampleImage.Orientation[0,0].ToString("0.############", CultureInfo.InvariantCulture), 
                                resampleImage.Orientation[1,0].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[2,0].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[0,1].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[1,1].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[2,1].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[0,2].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[1,2].ToString("0.############", CultureInfo.InvariantCulture),
                                resampleImage.Orientation[2,2].ToString("0.############", CultureInfo.InvariantCulture)
                            };
                        }
                    }
                    // Numbers the parameter sets within one level, so file names read level_set.
                    int fileCounter2 = 0;
                    foreach(ElastixParameters item in transformixParameters)
                    {
                        // Only the innermost level of Transformix 1 ends the chain. With IgnoreIT
                        // set, transformDepth is 0, so this is Transformix 1's top level.
                        if(j==1 && k==transformDepth)
                        {
                            item["InitialTransformParametersFileName"] = lastTransirmixFile;
                        }
                        else
                        {
                            // File n_m names file n+1_m as its initial transform, or the last set of level n+1
                            // when that level has fewer sets, so for example
                            // tansformixparameters_0_0 chains to 1_0, then 2_0 and so on.
                            int nextSetCount = k < transformDepth ? transform.InitialTransform.TransformParameters.Count : this.GetNumberedInput("Transformix", j - 1).GetValue<TransformixParameter>().TransformParameters.Count;
                            // The path is wrapped in quotes inside the value so that spaces in the
                            // work folder survive in the parameter file.
                            item["InitialTransformParametersFileName"] = new List<string> { "\"" + Path.Combine(workDirectory, "tansformixparameters_" + (fileCounter + 1).ToString() + "_" + Math.Min(fileCounter2, nextSetCount - 1).ToString() + ".txt") + "\"" };
                        }
                        item.WriteTo(Path.Combine(workDirectory, "tansformixparameters_" + fileCounter.ToString() + "_" + fileCounter2.ToString() + ".txt"));
                        fileCounter2++;
                    }
                    // Advancing the level counter after each level is what lets file n point at
                    // n+1 above.
                    fileCounter++;
                    transform = transform.InitialTransform;
                }
            }

            // Create jobs
            this.jobs = new List<TransformixJob>();
            if (!this.Aborting)
            {
                for (int i=0; i < this.numImages; i++)
                {
                    Image4DFloat movingImage = this.GetNumberedInput("Image", i + 1).GetValue<Image4DFloat>();
                    // With PFT off, every frame uses set 0 of the outermost level. With PFT on,
                    // frame t uses set t until the last set; for example 3 sets and 5 frames use
                    // 0, 1, 2, 2, 2.
                    if (this.pft == false)
                    {
                        for (int t = 0; t < movingImage.SizeT; t++)
                        {
                            jobs.Add(new TransformixJob(Path.Combine(workDirectory, "tansformixparameters_0_0.txt"), Path.Combine(workDirectory, "m" + i.ToString() + "t" + t.ToString(), "image.mhd"), Path.Combine(workDirectory, "m" + i.ToString() + "t" + t.ToString() + "out"), transformixExe));
                        }
                    }
                    else
                    {
                        int transformIndex = 0;
                        for (int t = 0; t < movingImage.SizeT; t++)
                        {
                            jobs.Add(new TransformixJob(Path.Combine(workDirectory, "tansformixparameters_0_" + transformIndex.ToString() + ".txt"), Path.Combine(workDirectory, "m" + i.ToString() + "t" + t.ToString(), "image.mhd"), Path.Combine(workDirectory, "m" + i.ToString() + "t" + t.ToString() + "out"), transformixExe));
                            // The count comes from the Transformix NumTransforms input, the one
                            // whose sets were written as level 0.
                            if (transformIndex < this.GetNumberedInput("Transformix", this.numTransforms).GetValue<TransformixParameter>().TransformParameters.Count - 1)
                            {
                                transformIndex++;
                            }
                        }
                    }
                }
                try
                {
                    // A false result means an abort; the node then returns without marking its
                    // outputs ready.
                    if (!this.Process())
                    {
                        DeleteWorkDir();
                        return;
                    }
                }
                catch(Exception e)
                {
                    DeleteWorkDir();
                    // Only the message is passed on, after the work folder has been removed.
                    throw new Exception(e.Message);
                }
               
            }
            else { DeleteWorkDir(); return; }

            for (int i = 0; i < numImages; i++)
            {
                Image4DFloat movingImage = this.GetNumberedInput("Image", i + 1).GetValue<Image4DFloat>();
                List<Image4DFloat> transfomredImages = new List<Image4DFloat>();
                for (int j = 0; j < movingImage.SizeT; j++)
                {
                    // result.mhd is read from each job's output folder, in frame order.
                    transfomredImages.Add((Image4DFloat)MHDParser.Read(Path.Combine(workDirectory, "m" + i.ToString() + "t" + j.ToString() + "out", "result.mhd")));
                }
                // Size, spacing, position and orientation come from the first transformed frame;
                // name, metadata and time offset come from the moving image.
                Image4DFloat outputImage = Image4DFloat.CreateEmpty(movingImage.Name, transfomredImages[0].SizeX, transfomredImages[0].SizeY, transfomredImages[0].SizeZ, transfomredImages.Count, transfomredImages[0].VoxelSizeX, transfomredImages[0].VoxelSizeY, transfomredImages[0].VoxelSizeZ, transfomredImages[0].Position, transfomredImages[0].Orientation, movingImage.Metadata, movingImage.TimeOffset);
                for (int j = 0; j < movingImage.SizeT; j++)
                {
                    outputImage.SetFrameData(transfomredImages[j], j);
                }
                this.GetNumberedOutput("Out", i + 1).SetValue(outputImage);
                // Abort is checked after each output image, before the next is read back.
                if (Aborting) { DeleteWorkDir(); return; }
            }
            // The folder is removed before SetAllOutputsReady, so downstream nodes never see the
            // files.
            DeleteWorkDir();
            SetAllOutputsReady();
        }

        /// <summary>
        /// Will help with deleting the work directory
        /// </summary>
        private void DeleteWorkDir()
        {
            // Cleanup results and temporary files
            if (Directory.Exists(workDirectory))
            {
                // Deletion is retried with 20 ms pauses, since files in the folder can still be
                // locked. The method throws on the fifth failed attempt, after about 100 ms of
                // waiting.
                int attempts = 0;
                bool success = false;
                while (attempts < 10 & success == false)
                {
                    try
                    {
                        Directory.Delete(workDirectory, true);
                        success = true;
                    }
                    catch
                    {
                        Thread.Sleep(20);
                        attempts++;
                        if (attempts == 5) { throw new Exception("Could not delete work directory"); }
                    }
                }
            }
        }

        /// <summary>
        /// Will apply all the custom settings of the node.
        /// </summary>
        /// <param name="presetParameters">The preset parameters.</param>
        private void ApplyCustomSettings(List<ElastixParameters> presetParameters)
        {
            // Each parameter set gets the same two values, overriding whatever the parameter input
            // held.
            foreach (ElastixParameters currentSettings in presetParameters)
            {
                currentSettings["FinalBSplineInterpolationOrder"] = new List<string>() { this.FIO.ToString() };
                // The invariant culture keeps a dot decimal separator in the parameter file.
                currentSettings["DefaultPixelValue"] = new List<string>() { this.dpv.ToString(CultureInfo.InvariantCulture) };
            }
        }

        /// <summary>
        /// Loop for executing and processing the jobs.
        /// </summary>
        private bool Process()
        {
            // done is the finished count last reported as progress, lastFinished the finished
            // count so far, and errors the number of failed jobs.
            int done = 0;
            int i;
            int errors = 0;
            int lastFinished = 0;

            // If it is true then quit the while loop, created when all the jobs are completed or there
            // is an error in the finished jobs.
            bool stopTracking = false;
            // When error occurs, save the error message here to be returned to parent method
            string ErrorMessage = "";

            // The progress of the transformation is equal to the number of jobs
            this.SetMaxProgressSteps(this.jobs.Count);

            // Each pass polls every job, tops up the running set and then sleeps 500 ms.
            while (!stopTracking)
            {
                // Set this to zero, this is the counter for the jobs run right now.
                i = 0;
                // Check the state of the running jobs.
                foreach (TransformixJob job in this.jobs)
                {
                    // Update returns false only in the poll where a failure is first detected, so
                    // each failing job adds one to errors.
                    bool gotResult = job.Update();
                    if (!gotResult)
                    {
                        errors++;
                        // Error text is kept only from the first failing job with a log: every
                        // line from the first containing "ERROR" to the end.
                        if(job.ErrorMessage != null && job.ErrorMessage.Length>0&&ErrorMessage.Length==0)
                        {
                            bool ErrorFlag = false;
                            for (int icount = 0; icount < job.ErrorMessage.Length; icount++)
                            {
                                if (ErrorFlag == false && job.ErrorMessage[icount].Contains("ERROR"))
                                {
                                    ErrorFlag = true;
                                }
                                if (ErrorFlag == true)
                                {
                                    ErrorMessage = ErrorMessage + "\n" + job.ErrorMessage[icount];
                                }
                            }
                        }
                    }
                    if (job.finished && !job.complete)
                    {
                        lastFinished++;
                        this.ProgressStep();
                        job.complete = true;
                    }
                    // i counts jobs that are running after this pass of updates.
                    if (job.started)
                    {
                        i++;
                    }
                }
                // Fill up the running queue with up to a maximum of maxStartedJobs
                if ((lastFinished + i) < jobs.Count && i < this.maxStartedJobs)
                {
                    foreach (TransformixJob job in this.jobs)
                    {
                        if (!job.started && !job.finished)
                        {
                            if (job.Start())
                            { i++; }
                            else// If the job fails to start return false. This is caused by setting the process to idle failed.
                            { return false; }
                        }
                        // Jobs already running count toward the limit, so the loop stops once the
                        // slots are full.
                        if (i == maxStartedJobs) { break; }
                    }
                }
                if (done < lastFinished)
                {
                    // For example, 3 of 12 jobs finished gives 25 percent. It is reported only
                    // when the count has grown.
                    this.SetRunProgress(((double)lastFinished / (double)jobs.Count) * 100);
                    done = lastFinished;
                }
                if (lastFinished == jobs.Count)
                {
                    // Emptying the list also makes a following abort check find no jobs to wait
                    // for.
                    this.jobs = new List<TransformixJob>();
                    stopTracking = true;
                }
                // This is so that the application don't take too much resources to check the state of the running processes.
                System.Threading.Thread.Sleep(500);
                if (this.Aborting)
                {
                    // Abort waits for running processes to exit on their own, without killing
                    // them, polling with 1 ms pauses. False then tells Evaluate to delete the
                    // folder.
                    bool done2 = false;
                    while (!done2)
                    {
                        done2 = true;
                        foreach (TransformixJob job in this.jobs)
                        {
                            job.Update();
                            if (job.started && !job.finished)
                            {
                                done2 = false;
                                System.Threading.Thread.Sleep(1);
                            }
                        }
                    }
                    return false;
                }
            }
            if(errors>0)
            {
                // Failures are raised only after every job has finished. The message gives the
                // count plus any extracted log lines.
                throw new Exception(errors.ToString() + " transformix jobs completed abnormally." + ErrorMessage);
            }

            return true;
        }
    }
}
