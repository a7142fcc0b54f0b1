/*
 * Performs ITK closing by reconstruction on each time frame of a 4D float image, using a
 * configurable kernel shape and per-axis radii. Evaluate sends the "Image" input through ITKFilter
 * and stores the result on "Out". ITKFilter converts every time index to an ITK image first. It
 * then filters the frames one after another on worker threads, while the calling thread polls for
 * progress and abort. Finally it joins the results back with the input through Image4D.CopyVoxels.
 * A single filter instance is reused for all frames.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;

using itk.simple;

using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes {
	/// <summary>
	/// Mice node object.
	/// </summary>
	class NodeImageClosingByReconstruction : Node {
		#region Block Variables
		// Class Settings 
		[DisplayName("Kernel"), Category("Node"), Browsable(true), Description("The shape of the structuring element.")]
		public ITKEnumHelper.KernelType Kernel { get { return kernel; } set { kernel = value; Invalidate(); } }
		private ITKEnumHelper.KernelType kernel;

		/// <summary>
		/// A negative value leaves the radius unchanged. A valid value triggers invalidation, so
		/// downstream results are recomputed.
		/// </summary>
		[DisplayName("Radius X"), Category("Node"), Browsable(true), Description("The radius of the kernel in the X direction, specified in voxels.")]
		public int RadiusX { get { return radiusX; } set { if (value >= 0) { radiusX = value; Invalidate(); } } }
		private int radiusX;

		[DisplayName("Radius Y"), Category("Node"), Browsable(true), Description("The radius of the kernel in the Y direction, specified in voxels.")]
		public int RadiusY { get { return radiusY; } set { if (value >= 0) { radiusY = value; Invalidate(); } } }
		private int radiusY;

		[DisplayName("Radius Z"), Category("Node"), Browsable(true), Description("The radius of the kernel in the Z direction, specified in voxels.")]
		public int RadiusZ { get { return radiusZ; } set { if (value >= 0) { radiusZ = value; Invalidate(); } } }
		private int radiusZ;
		#endregion
		#region Public Methods
		public NodeImageClosingByReconstruction() {
			this.Name = "Reconstruction";
			this.Description = "Closing by Reconstruction";
			this.ToolTip = "This filter is similar to the morphological closing, but contrary to the morphological closing, the closing by reconstruction preserves the shape of the components. The closing by reconstruction of an image \"f\" is defined as:" +
				"<br><br>ClosingByReconstruction(f) = ErosionByReconstruction(f, Dilation(f))." +
				"<br><br>Closing by reconstruction not only preserves structures preserved by the dilation, but also levels raises the contrast of the darkest regions. If PreserveIntensities is on, a subsequent reconstruction by dilation using a marker image that is the original image for all unaffected pixels." +
				"<br><br>Closing by reconstruction is described in Chapter 6.3.9 of Pierre Soille's book \"Morphological Image Analysis: Principles and Applications\", Second Edition, Springer, 2003.";

			this.NodeVersion = "0.1";
			this.AddOutput<Image4DFloat>("Out");
			this.AddInput<Image4DFloat>("Image");
					
			// Each radius of 1 gives a 3-voxel extent on that axis in ITK, so the default kernel
			// is a 3x3x3 ball.
			this.RadiusX = 1;
			this.RadiusY = 1;
			this.RadiusZ = 1;
			this.Kernel = ITKEnumHelper.KernelType.Ball;
			this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
		}

		public override void Evaluate() {
			Outputs["Out"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DFloat>()));
			this.SetAllOutputsReady();
		}
		#endregion
		#region Private Methods
		private Image4DFloat ITKFilter(Image4DFloat input) {
			// The setters keep every radius non-negative, so a zero sum means all three are zero.
			if(RadiusX + RadiusY + RadiusZ == 0) {
				throw new Exception("The kernel needs to be at least one voxel in one direction.");
			} else {
				List<Image> inputImageITK = new List<Image>();
				List<Image> resultImageITK = new List<Image>();
				ClosingByReconstructionImageFilter Filter = new ClosingByReconstructionImageFilter();
				Filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
				Filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(Kernel));
				// This lets ITK use every logical processor for each frame, on top of the single
				// worker thread per frame below.
				Filter.SetNumberOfThreads((uint)Environment.ProcessorCount);
				string errorMessage = null;

				Image4DFloat result = new Image4DFloat();

				// There is one ITK image per time index from 0 to SizeT-1, so the list order is
				// the frame order.
				for(int i = 0; i < input.SizeT; i++) {
					inputImageITK.Add(input.ToItkImage(i));
				}

				// Progress is split evenly across frames. With 5 frames the step is 20, so frame
				// index 3 at filter progress 0.25 reports 3*20 + 0.25*20 = 65.
				double stepSize = 100.0 / inputImageITK.Count;
				int index = 0;
				bool abortbool = false;

				foreach(Image image in inputImageITK) {
					// The worker either appends the filtered frame or records the exception
					// message. The caller waits for it to finish before moving on, so only one
					// frame is ever in flight.
					Thread thread = new Thread(delegate () {
						try {
							resultImageITK.Add(Filter.Execute(image));
						} catch(Exception ex) {
							errorMessage = ex.Message;
						}
					});
					thread.Start();

					while(thread.IsAlive) {
						Thread.Sleep(20);

						SetRunProgress(Filter.GetProgress() * stepSize + index * stepSize);

						// Filter.Abort is called at most once per run. Polling continues until the
						// worker thread ends.
						if(Aborting) {
							if(!abortbool) {
								abortbool = true;
								Filter.Abort();
							}
						}
					}

					// An abort ends the frame loop before any error check, and leaves result as
					// the freshly created empty image.
					if(abortbool) {
						break;
					}

					// A failure on the worker thread surfaces here as a new exception on the
					// calling thread that keeps the original message.
					if (errorMessage != null) {
						throw new Exception(errorMessage);
					}

					++index;
				}

				// The frames are reassembled only when every frame was processed.
				if(!abortbool) {
					result = Image4D.CopyVoxels(input, resultImageITK);
				}

				return result;
			}
		}
		#endregion
	}
}
