/*
 * Applies a grayscale morphological closing to each time frame of a 4D float image, with a kernel
 * whose shape and per-axis radii are node properties. Evaluate hands the "Image" input to
 * ITKFilter and publishes the result on "Out". ITKFilter runs one ITK filter on the frames in
 * turn, each on its own worker thread. Meanwhile the calling thread polls that thread to report
 * progress and pass on an abort. The filtered frames are then combined with the input through
 * Image4D.CopyVoxels.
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
	class NodeImageClosing : Node {
		#region Block Variables
		// Class Settings 
		[DisplayName("Kernel"), Category("Node"), Browsable(true), Description("The shape of the structuring element.")]
		public ITKEnumHelper.KernelType Kernel { get { return kernel; } set { kernel = value; Invalidate(); } }
		private ITKEnumHelper.KernelType kernel;

		/// <summary>
		/// Negative values are ignored, so each radius stays zero or above. A change that is
		/// accepted invalidates the node so it is evaluated again.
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
		public NodeImageClosing() {
			this.Name = "Closing";
			this.NodeVersion = "0.1";
			this.ToolTip = "This filter removes small (i.e., smaller than the structuring element) holes and tube like structures in the interior or at the boundaries of the image." +
				"<br><br>The morphological closing of an image \"f\" is defined as: Closing(f) = Erosion(Dilation(f)).";
            
			this.AddOutput<Image4DFloat>("Out");
			this.AddInput<Image4DFloat>("Image");

			// With ITK's radius convention of 2r+1 voxels per axis, these defaults give a 3x3x3
			// ball.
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
			// The setters reject negatives, so this throws only when all three radii are zero.
			if(RadiusX == 0 && RadiusY == 0 && RadiusZ == 0) {
				throw new Exception("The kernel needs to be at least one voxel in one direction.");
			} else {
				GrayscaleMorphologicalClosingImageFilter Filter = new GrayscaleMorphologicalClosingImageFilter();

				Filter.SetKernelRadius(new VectorUInt32(new uint[] { (uint)RadiusX, (uint)RadiusY, (uint)RadiusZ }));
				Filter.SetKernelType(ITKEnumHelper.ConvertKernelEnum(Kernel));

				List<Image> inputImageITK = input.ToItkImageList();
				List<Image> resultImageITK = new List<Image>();
				Image4DFloat result = new Image4DFloat();
				// Each frame gets an equal share of the 0 to 100 progress range. With 4 frames,
				// stepSize is 25, and frame index 2 at filter progress 0.5 reports 2*25 + 0.5*25 =
				// 62.5.
				double stepSize = 100.0 / inputImageITK.Count;
				int index = 0;
				bool abortbool = false;

				string errorMessage = null;

				foreach(Image image in inputImageITK) {
					// The delegate writes either the filtered frame or the exception message into
					// captured locals. The polling loop waits for each thread to end before the
					// next frame starts, so results are added in frame order.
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

						// The abort is passed to the filter only once. The loop then keeps waiting
						// until the worker thread has ended.
						if(Aborting) {
							if(!abortbool) {
								abortbool = true;
								Filter.Abort();
							}
						}
					}

					// This is checked before the error, so an aborted run stops without throwing
					// and returns the empty image created above.
					if(abortbool) {
						break;
					}

					// A failure on the worker thread is raised again here, on the calling thread,
					// carrying only its message.
					if(errorMessage != null) {
						throw new Exception(errorMessage);
					}

					++index;
				}

				if(!abortbool) {
					result = Image4D.CopyVoxels(input, resultImageITK);
				}

				return result;
			}
		}
		#endregion
	}
}
