/*
 * Runs a geodesic active contour level-set segmentation on every time frame of a 4D float image.
 * Evaluate passes the initial level set and the edge potential map to ITKFilter. ITKFilter
 * converts both inputs into one ITK image per frame and runs a single configured filter on each
 * frame in turn, each run on its own worker thread. The calling thread polls that thread to report
 * progress and to forward an abort request. The per-frame results are then copied back into a new
 * 4D image.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using itk.simple;
using Mice.Types;
using System.ComponentModel;
using System.Threading;

namespace Mice.Nodes
{
    class NodeImageGeodesicSegmentation : Node
    {
        /// <summary>
        /// Backing fields for the filter settings; their setters drop out-of-range values silently,
        /// so each field keeps its last accepted value.
        /// </summary>
        double aScale, cScale, pScale, mErr;
        bool rd;
        int it;

        [DisplayName("Advection Scaling")]
        [Category("Node")]
        [Browsable(true)]
        [Description("An advection term is constructed from the negative gradient of the edge potential image.")]
        public double AScale
        {
            get => aScale;
            set
            {
                // A value of zero or below is ignored without error, and Invalidate runs only when
                // a value is actually stored.
                if (value > 0.0)
                {
                    aScale = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Curvature Scaling")]
        [Category("Node")]
        [Browsable(true)]
        [Description("In general, the larger the curvature scaling, the smoother the resulting contour.")]
        public double CScale
        {
            get => cScale;
            set
            {
                if (value > 0.0)
                {
                    cScale = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Propagation Scaling")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Sets the inflation force, i.e. higher value gives faster propagation.")]
        public double PScale
        {
            get => pScale;
            set
            {
                if(value > 0.0)
                {
                    pScale = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Maximum RMS Error")]
        [Category("Node")]
        [Browsable(true)]
        [Description("This parameter is used to determine when the solution has converged. A lower value will result in a tighter-fitting solution, but will require more computations. Too low a value could put the solver into an infinite loop unless a reasonable NumberOfIterations parameter is set. Values should always be greater than 0.0 and less than 1.0.")]
        public double MErr
        {
            get => mErr;
            set
            {
                // Only values above zero are stored; any other value leaves the previous
                // convergence threshold in place.
                if (value > 0.0)
                {
                    mErr = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Reverse Expansion Direction")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Reverses from expansion to contraction, or vice versa.")]
        public bool RD
        {
            get => rd;
            // Invalidate runs on every assignment, even when the value does not change.
            set { rd = value; Invalidate(); }
        }

        [DisplayName("Iterations")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Set the number of iterations.")]
        public int It
        {
            get => it;
            set
            {
                
                // Rejecting zero and negatives keeps the (uint) cast in ITKFilter from wrapping a
                // negative count into a huge iteration number.
                if(value > 0)
                {
                    it = value;
                    Invalidate();
                }
            }
        }

        public NodeImageGeodesicSegmentation() : base()
        {
            Name = "Geodesic Segmentation";
            Description = "Active Contour Level Set";
            ToolTip = "Segments structures in images based on a user supplied edge potential map. An initial contour is propagated outwards (or inwards) until it ''sticks'' to the shape boundaries. This is done by using a level set speed function based on a user supplied edge potential map.<br><br>This filter requires two inputs. The first input is a initial level set. The initial level set is a real image which contains the initial contour/surface as the zero level set. For example, a signed distance function from the initial contour/surface is typically used. Unlike the simpler Shape Detection Level Set Image Filter the initial contour does not have to lie wholly within the shape to be segmented. The initial contour is allow to overlap the shape boundary. The extra advection term in the update equation behaves like a doublet and attracts the contour to the boundary. This approach for segmentation follows that of Caselles et al (1997).<br><br>The second input is the feature image. For this filter, this is the edge potential map. General characteristics of an edge potential map is that it has values close to zero in regions near the edges and values close to one inside the shape itself. Typically, the edge potential map is computed from the image gradient.";
            NodeVersion = "0.1";

            AddOutput<Image4DFloat>("Output");

            // The order in which the inputs are added matches the two inputs that Evaluate reads
            // by name: the level set comes first, the edge potential map second.
            AddInput<Image4DFloat>("Initial Level Set");
            AddInput<Image4DFloat>("Edge Potential");
            // The defaults go through the property setters, so each one passes the same range
            // check and calls Invalidate.
            AScale = 1;
            CScale = 1;
            PScale = 1;
            MErr = 0.01;
            RD = false;
            It = 1000;

            References.Add("\"Geodesic Active Contours\", V. Caselles, R. Kimmel and G. Sapiro. International Journal on Computer Vision, Vol 22, No. 1, pp 61-97, 1997");
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        public override void Evaluate()
        {
            // The level set is the image that gets segmented frame by frame; the edge potential
            // map supplies the feature frame with the same index.
            Outputs["Output"].SetValue(ITKFilter(Inputs["Initial Level Set"].GetValue<Image4DFloat>(), Inputs["Edge Potential"].GetValue<Image4DFloat>()));
            SetAllOutputsReady();
        }

        private Image4DFloat ITKFilter(Image4DFloat inputImage, Image4DFloat inputImagePM)
        {
            // One filter instance is configured here and reused for every frame; the runs never
            // overlap, so its settings and progress belong to one frame at a time.
            GeodesicActiveContourLevelSetImageFilter Filter = new GeodesicActiveContourLevelSetImageFilter();
            Filter.SetAdvectionScaling(AScale);
            Filter.SetCurvatureScaling(CScale);
            Filter.SetPropagationScaling(PScale);
            Filter.SetReverseExpansionDirection(RD);
            Filter.SetMaximumRMSError(MErr);
            Filter.SetNumberOfIterations((uint)It);

            List<itk.simple.Image> inputImageITK = new List<itk.simple.Image>();
            List<itk.simple.Image> inputImageITKPM = new List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new List<itk.simple.Image>();
            // Set by the polling loop the first time Aborting is seen, so Filter.Abort is called
            // at most once per call.
            bool aborted = false; //prevent multiple Abort() calls

            //For Progress-----------------
            int inputImageITKFraction = inputImage.SizeT;
            // Each frame gets an equal share of 100; with 4 frames each frame is worth 25 points
            // of progress.
            double perImageFraction = 100.0 / inputImageITKFraction;
            int fractionsDone = 0;
            // Written by the worker thread when the filter throws, and read by this thread only
            // after the worker has ended.
            string exceptionMessage = null;
            //-----------------------------

            for (int i = 0; i < inputImage.SizeT; i++)
            {
                // Each time index becomes a separate ITK image, so the filter only ever sees one
                // frame.
                inputImageITK.Add(inputImage.ToItkImage(i, true));
            }

            for (int i = 0; i < inputImagePM.SizeT; i++)
            {
                inputImageITKPM.Add(inputImagePM.ToItkImage(i, true));
            }

            foreach (itk.simple.Image inputImageITKItem in inputImageITK)
            {
                // The lambda captures the current foreach item, so each worker filters only the
                // frame it was created for.
                Thread cit = new Thread(() =>
                {
                    //We catch the exceptions from within these threads
                    try
                    {
                        // IndexOf pairs this frame with the edge potential frame at the same
                        // position. If the edge potential has fewer frames, the indexer throws and
                        // the error is caught below. Results are appended in frame order because
                        // only one worker runs at a time.
                        resultImageITK.Add(Filter.Execute(inputImageITKItem, inputImageITKPM[inputImageITK.IndexOf(inputImageITKItem)]));
                    }
                    catch (Exception e)
                    {
                        // Only the message is kept, so the exception thrown later on the calling
                        // thread does not carry the original type or stack trace.
                        exceptionMessage = e.Message;
                    }
                });

                cit.Start();

                // The loop ends only when the worker has finished, so the next frame never starts
                // while a run is still active.
                while (cit.IsAlive)
                {
                    Thread.Sleep(20);
                    // Overall progress is the finished frames plus the current frame's share. For
                    // example, with 4 frames (25 each), 2 frames done and a filter progress of
                    // 0.5, the value is 0.5*25 + 2*25 = 62.5.
                    SetRunProgress((Filter.GetProgress() * perImageFraction) + (fractionsDone * perImageFraction));

                    if (Aborting)
                    {
                        if (!aborted)
                        {
                            aborted = true;
                            Filter.Abort();
                        }
                    }
                }

                // After an abort, no later frame is started.
                if (aborted)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    // The worker's error is raised on the calling thread once the worker has
                    // stopped, so Evaluate does not set the output.
                    throw new Exception(exceptionMessage);
                }

                fractionsDone++; //All progress-bar related, fraction done, 100 / image array total elements = fraction
            }

            Image4DFloat result = new Image4DFloat();
            // When aborting, the returned image is a freshly constructed Image4DFloat and the
            // partial per-frame results are not copied.
            if (!Aborting)
                result = Image4D.CopyVoxels(inputImage, resultImageITK);     

            return result;
        }  
    }
}
