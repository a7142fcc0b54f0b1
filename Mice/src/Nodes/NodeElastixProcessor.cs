using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Mice.Types;
using Mice.Utility.IO;
using Mice.Utility.MHD;

namespace Mice.Nodes
{
    /// <summary>
    /// Registers every frame of the moving image to the fixed image with the elastix executable,
    /// one ElastixJob per frame, and gives the registered image and the transforms (one
    /// parameter set per frame) for transformix.
    /// </summary>
    internal class NodeElastixProcessor : Node
    {
        /// <summary>
        /// A rigid registration with mutual information, used until the user edits the
        /// parameters.
        /// </summary>
        private const string DefaultParameters =
            "(FixedInternalImagePixelType \"float\")\n(MovingInternalImagePixelType \"float\")\n" +
            "(Registration \"MultiResolutionRegistration\")\n(Interpolator \"BSplineInterpolator\")\n" +
            "(ResampleInterpolator \"FinalBSplineInterpolator\")\n(Resampler \"DefaultResampler\")\n" +
            "(FixedImagePyramid \"FixedRecursiveImagePyramid\")\n(MovingImagePyramid \"MovingRecursiveImagePyramid\")\n" +
            "(Optimizer \"AdaptiveStochasticGradientDescent\")\n(Transform \"EulerTransform\")\n" +
            "(Metric \"AdvancedMattesMutualInformation\")\n(AutomaticTransformInitialization \"true\")\n" +
            "(AutomaticScalesEstimation \"true\")\n(HowToCombineTransforms \"Compose\")\n" +
            "(NumberOfHistogramBins 32)\n(NumberOfResolutions 4)\n(MaximumNumberOfIterations 250)\n" +
            "(ImageSampler \"RandomCoordinate\")\n(NumberOfSpatialSamples 2048)\n(NewSamplesEveryIteration \"true\")\n" +
            "(BSplineInterpolationOrder 1)\n(FinalBSplineInterpolationOrder 3)\n(DefaultPixelValue 0)\n";

        private ElastixString parameters;
        private int maxStartedJobs = 4;
        private string workDirectory;
        private string elastixExe;

        /// <summary>
        /// Base64 of the UTF-8 text of the elastix parameter file.
        /// </summary>
        [DisplayName("Parameters")]
        [Category("Elastix")]
        [Browsable(true)]
        [Description("The elastix parameter file used for the registration.")]
        public ElastixString Parameters
        {
            get { return this.parameters; }
            set
            {
                this.parameters = value;
                this.Invalidate();
            }
        }

        public NodeElastixProcessor()
            : base()
        {
            Name = "Elastix";
            NodeVersion = "0.1";
            this.ToolTip = "Uses elastix to register each frame of the moving image to the fixed image, optionally within masks and starting from an initial transform. Gives the registered image and the transform, which Transformix can apply to other images.<br><br>For more information about elastix and transformix, visit their homepage at http://elastix.isi.uu.nl.";
            this.References.Add("S. Klein, M. Staring, K. Murphy, M.A. Viergever, J.P.W. Pluim, \"elastix: a toolbox for intensity based medical image registration\", IEEE Transactions on Medical Imaging, vol. 29, no. 1, pp. 196 - 205, January 2010.");
            this.References.Add("D.P. Shamonin, E.E. Bron, B.P.F. Lelieveldt, M. Smits, S. Klein and M. Staring, \"Fast Parallel Image Registration on CPU and GPU for Diagnostic Classification of Alzheimer’s Disease\", Frontiers in Neuroinformatics, vol. 7, no. 50, pp. 1-15, January 2014.");

            // The work folder is keyed by the node ID, so several elastix nodes do not share
            // temporary files.
            workDirectory = Path.Combine(Folders.ElastixWorkFolder, this.ID.ToString() + Path.DirectorySeparatorChar);
            elastixExe = Folders.ApplicationFolder + @"\External\Elastix\elastix.exe";
            parameters = Convert.ToBase64String(Encoding.UTF8.GetBytes(DefaultParameters));

            AddInput<Image4DFloat>("Fixed");
            AddInput<Image4DFloat>("Moving");
            AddInputOptional<Image4DBool>("Fixed Mask");
            AddInputOptional<Image4DBool>("Moving Mask");
            AddInputOptional<TransformixParameter>("Initial Transform");
            AddOutput<Image4DFloat>("Out");
            AddOutput<TransformixParameter>("Transformix");
        }

        public override void Evaluate()
        {
            // Files left over from an earlier or aborted run are cleared first, so their results
            // cannot be read as new ones.
            DeleteWorkDir();
            Image4DFloat fixedImage = Inputs["Fixed"].GetValue<Image4DFloat>();
            Image4DFloat movingImage = Inputs["Moving"].GetValue<Image4DFloat>();
            Image4DBool fixedMask = Inputs["Fixed Mask"].HasConnectedNodes() ? Inputs["Fixed Mask"].GetValue<Image4DBool>() : null;
            Image4DBool movingMask = Inputs["Moving Mask"].HasConnectedNodes() ? Inputs["Moving Mask"].GetValue<Image4DBool>() : null;
            TransformixParameter initialTransform = Inputs["Initial Transform"].HasConnectedNodes() ? Inputs["Initial Transform"].GetValue<TransformixParameter>().Clone() : null;

            // The result image is always written as float MHD, so it can be read back.
            ElastixParameters elastixParameters = new ElastixParameters();
            elastixParameters.Parse(Parameters.ConvertFromBase64());
            elastixParameters["WriteResultImage"] = new List<string> { "\"true\"" };
            elastixParameters["ResultImageFormat"] = new List<string> { "\"mhd\"" };
            elastixParameters["ResultImagePixelType"] = new List<string> { "\"float\"" };
            string parameterFile = Path.Combine(workDirectory, "parameters.txt");
            elastixParameters.WriteTo(parameterFile);

            string initialTransformFile = initialTransform != null ? WriteInitialTransform(initialTransform) : null;
            List<ElastixJob> jobs = new List<ElastixJob>();

            // Frame t of the moving image is registered to frame t of the fixed image (and its
            // masks) when the frame counts match, and to frame 0 otherwise.
            for (int t = 0; t < movingImage.SizeT; t++)
            {
                string frameDirectory = Path.Combine(workDirectory, "t" + t.ToString());
                ElastixJobParameter job = new ElastixJobParameter()
                {
                    FixedFilename = Path.Combine(frameDirectory, "fixed.mhd"),
                    MovingFilename = Path.Combine(frameDirectory, "moving.mhd"),
                    ParameterFilename = parameterFile,
                    InitialTransformFilename = initialTransformFile,
                    OutputDirectory = Path.Combine(frameDirectory, "out")
                };
                MHDParser.Write(fixedImage.Clone3D(fixedImage.SizeT == movingImage.SizeT ? t : 0), job.FixedFilename, false, false);
                MHDParser.Write(movingImage.Clone3D(t), job.MovingFilename, false, false);
                if (fixedMask != null)
                {
                    job.FixedMaskFilename = Path.Combine(frameDirectory, "fixedmask.mhd");
                    MHDParser.Write(fixedMask.Clone3D(fixedMask.SizeT == movingImage.SizeT ? t : 0), job.FixedMaskFilename, false, false);
                }
                if (movingMask != null)
                {
                    job.MovingMaskFilename = Path.Combine(frameDirectory, "movingmask.mhd");
                    MHDParser.Write(movingMask.Clone3D(movingMask.SizeT == movingImage.SizeT ? t : 0), job.MovingMaskFilename, false, false);
                }
                Directory.CreateDirectory(job.OutputDirectory);
                jobs.Add(new ElastixJob(job, elastixExe));
            }

            try
            {
                this.Process(jobs);
            }
            catch (Exception e)
            {
                DeleteWorkDir();
                throw new Exception(e.Message);
            }
            if (this.Aborting) { DeleteWorkDir(); return; }

            TransformixParameter transform = new TransformixParameter();
            transform.InitialTransform = initialTransform;
            transform.TimeOffset = movingImage.TimeOffset;
            List<Image4DFloat> registeredImages = new List<Image4DFloat>();
            for (int t = 0; t < movingImage.SizeT; t++)
            {
                string outDirectory = Path.Combine(workDirectory, "t" + t.ToString(), "out");
                registeredImages.Add((Image4DFloat)MHDParser.Read(Path.Combine(outDirectory, "result.0.mhd")));
                transform.TransformParameters.Add(ElastixParameters.Open(Path.Combine(outDirectory, "TransformParameters.0.txt")));
            }
            // The output takes its geometry from the first registered frame, and its name,
            // metadata and time offset from the moving image.
            Image4DFloat first = registeredImages[0];
            Image4DFloat outputImage = Image4DFloat.CreateEmpty(movingImage.Name, first.SizeX, first.SizeY, first.SizeZ, registeredImages.Count, first.VoxelSizeX, first.VoxelSizeY, first.VoxelSizeZ, first.Position, first.Orientation, movingImage.Metadata, movingImage.TimeOffset);
            for (int t = 0; t < registeredImages.Count; t++)
            {
                outputImage.SetFrameData(registeredImages[t], t);
            }
            DeleteWorkDir();

            Outputs["Out"].SetValue(outputImage);
            Outputs["Transformix"].SetValue(transform);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Writes the chain of the initial transform as initial_0.txt, initial_1.txt, ..., each
        /// naming the next as its initial transform, and returns the head file. Only the first
        /// parameter set of each level is used.
        /// </summary>
        private string WriteInitialTransform(TransformixParameter transform)
        {
            int depth = transform.Depth();
            for (int k = 0; k <= depth; k++)
            {
                ElastixParameters level = transform.TransformParameters[0];
                if (k == depth)
                    level["InitialTransformParametersFileName"] = new List<string> { "\"NoInitialTransform\"" };
                else
                    level["InitialTransformParametersFileName"] = new List<string> { "\"" + Path.Combine(workDirectory, "initial_" + (k + 1).ToString() + ".txt") + "\"" };
                level.WriteTo(Path.Combine(workDirectory, "initial_" + k.ToString() + ".txt"));
                transform = transform.InitialTransform;
            }
            return Path.Combine(workDirectory, "initial_0.txt");
        }

        /// <summary>
        /// Runs the jobs, at most maxStartedJobs at a time, until all have finished or the node is
        /// aborted; throws if any job failed, with the log of the first failure from its first
        /// "ERROR" line on.
        /// </summary>
        private void Process(List<ElastixJob> jobs)
        {
            int failed = 0;
            string errorMessage = "";
            this.SetMaxProgressSteps(jobs.Count);

            while (jobs.Any(job => !job.finished))
            {
                foreach (ElastixJob job in jobs)
                {
                    if (!job.Update())
                    {
                        failed++;
                        if (errorMessage.Length == 0 && job.ErrorMessage != null)
                            errorMessage = "\n" + string.Join("\n", job.ErrorMessage.SkipWhile(line => !line.Contains("ERROR")));
                    }
                    if (job.finished && !job.complete)
                    {
                        job.complete = true;
                        this.ProgressStep();
                    }
                }

                // On abort no new job starts, and the running ones are waited for, so the work
                // folder is no longer in use when it is deleted.
                if (this.Aborting)
                {
                    while (jobs.Any(job => job.started && !job.finished))
                    {
                        foreach (ElastixJob job in jobs) job.Update();
                        Thread.Sleep(1);
                    }
                    return;
                }

                int running = jobs.Count(job => job.started);
                foreach (ElastixJob job in jobs.Where(job => !job.started && !job.finished).Take(this.maxStartedJobs - running).ToList())
                {
                    job.Start();
                }
                Thread.Sleep(500);
            }
            if (failed > 0)
            {
                throw new Exception(failed.ToString() + " elastix jobs completed abnormally." + errorMessage);
            }
        }

        /// <summary>
        /// Deletion is retried with a 20 ms pause, since files can stay locked briefly after
        /// elastix exits; the fifth failure throws.
        /// </summary>
        private void DeleteWorkDir()
        {
            int attempts = 0;
            while (Directory.Exists(workDirectory))
            {
                try
                {
                    Directory.Delete(workDirectory, true);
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
}
