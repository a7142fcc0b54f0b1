/*
 * Grows a boolean mask from one seed voxel in each time frame of a float image, using the ITK
 * confidence-connected filter. Evaluate checks the seed against the image size, sets up one filter
 * from the properties and splits the input into one ITK volume per frame. It then runs the filter
 * on a worker thread for each frame in turn. The calling thread polls every 20 ms to report
 * progress and pass on an abort. Results collect in a shared list that is copied into an empty
 * clone of the input, and an abort leaves the output as that empty clone.
 */
using Mice.Types;
using System;
using System.Collections.Generic;
using System.Threading;
using DC = System.ComponentModel;
using itk.simple;

namespace Mice.Nodes {

    class NodeImageConfidenceThreshold : Node {
		/// <summary>
		/// Half-width of the accepted interval, in standard deviations. For a seed neighbourhood
		/// with mean 100 and standard deviation 4, the default 2.5 accepts values from 90 to 110.
		/// </summary>
		private double multiplier = 2.5;
		/// <summary>
		/// Stored as a double but truncated to a whole voxel count when handed to the filter, so
		/// 3.7 becomes 3.
		/// </summary>
		private double inr = 3.0;
        /// <summary>
        /// Number of refinement passes. The setter keeps only values of 1 or more, so zero cannot
        /// be set through the property.
        /// </summary>
        private int ni = 25;
        /// <summary>
        /// The setters keep seed indices non-negative. The upper limit is checked only in Evaluate,
        /// against the size of the connected image.
        /// </summary>
        private int iX;
        private int iY;
        private int iZ;

		#region Public Properties

		[DC.DisplayName("Multiplier"), DC.Category("Threshold"), DC.Browsable(true), DC.Description("Set the multiplier to define the confidence interval. Multiplier can be anything greater than zero.")]
		public double Multiplier {
			get { return multiplier; }
			// A rejected value keeps the old setting and does not invalidate the node.
			set { if (value > 0) { multiplier = value; Invalidate(); } }
		}

		[DC.DisplayName("Initial Neighborhood Radius"), DC.Category("Threshold"), DC.Browsable(true), DC.Description("Set the radius of the neighborhood over which the statistics are evaluated.")]
		public double INR {
			get { return inr; }
			set { if (value > 0) { inr = value; Invalidate(); } }
		}

        [DC.DisplayName("Number Of Iterations"), DC.Category("Threshold"), DC.Browsable(true), DC.Description("Set the maximum number of iterations.")]
        public int NI {
            get { return ni; }
            set { if (value > 0) { ni = value; Invalidate(); } }
        }

        [DC.DisplayName("Seed X"), DC.Category("Seed"), DC.Browsable(true), DC.Description("X-Index of the seed voxel.")]
        public int IX {
            get { return iX; }
            set { if (value >= 0) { iX = value; Invalidate(); } }
        }

        [DC.DisplayName("Seed Y"), DC.Category("Seed"), DC.Browsable(true), DC.Description("Y-Index of the seed voxel.")]
        public int IY {
            get { return iY; }
            set { if (value >= 0) { iY = value; Invalidate(); } }
        }

        [DC.DisplayName("Seed Z"), DC.Category("Seed"), DC.Browsable(true), DC.Description("Z-Index of the seed voxel.")]
        public int IZ {
            get { return iZ; }
            set { if (value >= 0) { iZ = value; Invalidate(); } }
        }

        #endregion

        #region Constructor

        public NodeImageConfidenceThreshold() {
            Name = "Confidence Threshold";
            NodeVersion = "0.1";
            ToolTip = "This filter extracts a connected set of pixels whose pixel intensities are consistent with the pixel statistics of a seed point. The mean and variance across a neighborhood (8-connected, 26-connected, etc.) are calculated for a seed point. Then pixels connected to this seed point whose values are within the confidence interval for the seed point are grouped. The width of the confidence interval is controlled by the \"Multiplier\" variable (the confidence interval is the mean plus or minus the \"Multiplier\" times the standard deviation). If the intensity variations across a segment were gaussian, a \"Multiplier\" setting of 2.5 would define a confidence interval wide enough to capture 99% of samples in the segment.<br><br>After this initial segmentation is calculated, the mean and variance are re-calculated.All the pixels in the previous segmentation are used to calculate the mean the standard deviation(as opposed to using the pixels in the neighborhood of the seed point). The segmentation is then recalculated using these refined estimates for the mean and variance of the pixel values.This process is repeated for the specified number of iterations.Setting the \"NumberOfIterations\" to zero stops the algorithm after the initial segmentation from the seed point.";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DFloat>("Image");

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        #endregion

        #region Functions

        public override void Evaluate() {
            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();

            List<itk.simple.Image> inputImageITK = new System.Collections.Generic.List<itk.simple.Image>();
            List<itk.simple.Image> resultImageITK = new System.Collections.Generic.List<itk.simple.Image>();

            // One seed is shared by all frames, so it must lie inside the spatial extent. There is
            // no time index.
            if (IX >= image.SizeX) { throw new Exception("X-Index too large for this image."); }
            if (IY >= image.SizeY) { throw new Exception("Y-Index too large for this image."); }
            if (IZ >= image.SizeZ) { throw new Exception("Z-Index too large for this image."); }

            itk.simple.ConfidenceConnectedImageFilter Filter = new itk.simple.ConfidenceConnectedImageFilter();
            // ITK takes the index in x, y, z order as unsigned values. The setters ensure these
            // casts only ever see non-negative numbers.
            Filter.AddSeed(new itk.simple.VectorUInt32(new uint[] { (uint)IX, (uint)IY, (uint)IZ }));
            Filter.SetMultiplier(Multiplier);
            Filter.SetNumberOfIterations((uint)NI);
            Filter.SetInitialNeighborhoodRadius((uint)INR);

            // Builds one 3D ITK image per frame. An image with zero frames leaves the list empty,
            // and the loop below then does nothing.
            for (int i = 0; i < image.SizeT; i++) {
                inputImageITK.Add(image.ToItkImage(i));
            }

            bool ITKAborted = false;

            int totalTimeCount = inputImageITK.Count;
            // Each frame owns an equal share of the 0–100 progress range; with 4 frames that is 25
            // per frame.
            double percentPerTimeStep = (100.0d / totalTimeCount);
            int currentTimeCount = 0;

            string exceptionMessage = null;

            foreach (var imageITK in inputImageITK) {
                // Each worker captures the current frame. The loop waits for the worker to finish
                // before starting the next, so only one thread uses Filter and resultImageITK at a
                // time and results stay in frame order.
                var threadFilterRun = new Thread(() => {
                    try {
                        resultImageITK.Add(Filter.Execute(imageITK));
                    } catch (Exception e) {
                        // An exception cannot cross to the calling thread, so only its message is
                        // kept here.
                        exceptionMessage = e.Message;
                    }
                });
                threadFilterRun.Start();
                while (threadFilterRun.IsAlive) {
                    Thread.Sleep(20);
                    // GetProgress is the fraction done for the current frame. Halfway through the
                    // second of 4 frames gives 0.5 × 25 + 1 × 25 = 37.5.
                    SetRunProgress((Filter.GetProgress() * percentPerTimeStep) + (currentTimeCount * percentPerTimeStep));
                    if (Aborting) {
                        // The flag makes Abort reach the filter only once, even though polling
                        // continues until the worker exits.
                        if (!ITKAborted) {
                            ITKAborted = true;
                            Filter.Abort();
                        }
                    }
                }

                // An aborted frame is not treated as an error, and the remaining frames are
                // skipped.
                if (ITKAborted) {
                    break;
                }

                // Rethrown as a plain Exception carrying only the worker's message, after the
                // worker has stopped.
                if (exceptionMessage != null) { throw new Exception(exceptionMessage); }

                currentTimeCount++;
            }

            Image4DBool outputImage = Image4DBool.CloneEmpty(image, "Connected Threshold");
            // Aborting is read again here, so an abort requested after the last frame finished
            // still yields the empty clone.
            if (!Aborting)
                outputImage = Image4DBool.CopyVoxels(outputImage, resultImageITK);

            Outputs["Out"].SetValue(outputImage);
            SetAllOutputsReady();
        }

        #endregion

    }

}
