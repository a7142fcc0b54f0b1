/*
 * Inverts a vector displacement field frame by frame with SimpleITK's WarpImageFilter. For each
 * time frame, the negated field is warped repeatedly by the current inverse estimate, starting
 * from a zero field. The per-frame estimates are then copied back into a vector image shaped like
 * the input. Each filter call runs on a worker thread while the calling thread polls for an abort
 * request.
 */
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorInvertDisplacement : Node
    {
        #region Parameters
        ITKEnumHelper.ResampleInterpolatorType interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear;

		[DisplayName("Interpolator"), Category("Node"), Browsable(true),
		Description("Specifies which interpolation method should be used for the resampling. Default is Linear interpolation.")] 
		public ITKEnumHelper.ResampleInterpolatorType Interpolator {
			get
			{ return interpolator; }
			set
			{ interpolator = value; Invalidate(); }
		}

		int it = 10;

		[DisplayName("Iterations"), Category("Node"), Browsable(true),
        Description("Set the number of iterations.")]
		public int It
		{
			get
			{ return it; }
			set
			{ 
				// A count of zero or less is ignored, and the previous value is kept.
				if (value > 0)
				{ it = value; Invalidate(); }
			}
		}
		#endregion Parameters

		public NodeVectorInvertDisplacement()
        {
            Name = "Invert";
            Description = "Invert Displacement Field";
            ToolTip = "Inverts a displacement field using a fixed-point approach.";
            NodeVersion = "0.1";

            this.AddOutput<Image4DVector3>("Output");
            this.AddInput<Image4DVector3>("Image");

            this.References.Add("Chen, Mingli & Lu, Weiguo & Chen, Quan & Ruchala, Kenneth & H Olivera, Gustavo. (2008). A simple fixed-point approach to invert a deformation field. Medical physics. 35. 81-8. 10.1118/1.2816107.");
            this.References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }
        public override void Evaluate()
        {
            Outputs["Output"].SetValue(ITKFilter(Inputs["Image"].GetValue<Image4DVector3>()));
            SetAllOutputsReady();
		}

		#region ITK
		private Image4DVector3 ITKFilter(Image4DVector3 inputImage)
		{
			List<itk.simple.Image> inputImages = new List<itk.simple.Image>();
			List<itk.simple.Image> resultImages = new List<itk.simple.Image>();
			bool abortFlag = false;

			string exceptionMessage = null;

			for (int i = 0; i < inputImage.SizeT; i++)
			{
				inputImages.Add(inputImage.ToItkImage(i));
			}

			var Filter = new itk.simple.WarpImageFilter();
			Filter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
			// Output geometry comes from the first frame and is reused for every frame, so the
			// input needs at least one frame.
			Filter.SetOutputParameteresFromImage(inputImages[0]);

			SetMaxProgressSteps(inputImages.Count * it);

			foreach (var v in inputImages)
			{
				// A new SimpleITK image is zero-filled, so the first pass warps with a zero
				// displacement and yields the negated field. A uniform field of (2,0,0) gives
				// (-2,0,0) at once and stays there.
				var resultImage  = new itk.simple.Image(v.GetSize(), itk.simple.PixelIDValueEnum.swigToEnum(v.GetPixelIDValue()));
				resultImage.CopyInformation(v);
				var v2 = -v;
				for (int i = 0; i < it; i++)
				{
					// The lambda captures resultImage, so each pass feeds the previous estimate
					// back into Execute. Passes never overlap, because the loop waits for each
					// thread to finish.
					var processThread = new System.Threading.Thread(() =>
					{
						try
						{
							resultImage = Filter.Execute(v2, resultImage);
						}
						catch (Exception ex)
						{
							exceptionMessage = ex.Message;
						}
					});
					ProgressStep();
					processThread.Start();
					// Polls every 20 ms, and abortFlag ensures that Abort is sent to the filter at
					// most once.
					while (processThread.IsAlive)
					{
						System.Threading.Thread.Sleep(20);
						if (Aborting && !abortFlag)
						{
							abortFlag = true;
							Filter.Abort();
						}
					}

					if (abortFlag)
					{
						return new Image4DVector3();
					}

					// A failure inside the worker is stored as text and rethrown here on the
					// calling thread as a plain Exception.
					if (exceptionMessage != null) throw new Exception(exceptionMessage);
				}
				resultImages.Add(resultImage);

			}
			Image4DVector3 finalResult = new Image4DVector3();

			// If an abort arrives after the last pass, an empty image is returned instead of the
			// copied result.
			if (!Aborting) finalResult = Image4DVector3.CopyVoxelsAsVector64(inputImage, resultImages);
			return finalResult;
		}
		#endregion ITK
	}
}
