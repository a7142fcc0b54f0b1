/*
 * Computes ITK fast-marching arrival times for every time frame of a float image. The march starts
 * either from one seed voxel given by TPX, TPY and TPZ or from every set voxel of an optional Bool
 * seed mask. ITKFilter configures one filter and runs it on each frame in a worker thread, while
 * the calling thread polls progress and abort state. The per-frame results are copied back into a
 * 4D image, and infinite values are replaced by InfNum. The node is kept out of the menu.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading;
using Mice.Types;
using Mice.Utility.ITK;

namespace Mice.Nodes
{
	/// <summary>
	/// Fast marching algorithm for solving Eikonal equation.
	/// </summary>
	internal class NodeFastMarching : Node
	{
		/// <summary>
		/// The seed coordinates default to voxel (0,0,0) and are used only when no seed mask is
		/// connected.
		/// </summary>
		private int tpX;		// Trial Point
		private int tpY;		// Trial Point
		private int tpZ;		// Trial Point
		/// <summary>
		/// Defaults to 0, so unreached voxels become 0 unless this is set.
		/// </summary>
		private float infNum;

        [DisplayName("Stopping Value")]
        [Category("Settings")]
        [Browsable(true)]
	    [Description("The algorithm can be terminated early by setting an appropriate stopping value. The algorithm terminates when the current arrival time being processed is greater than the stopping value.")]
        public double ST
	    {
	        get => st;
	        set
	        {
	            st = value;
	            Invalidate();
	        }
	    }

	    /// <summary>
	    /// Passed to SetStoppingValue; the same limit applies to every frame.
	    /// </summary>
	    private double st = 100;

		/// <summary>
		/// Seed voxel X position.
		/// </summary>
	    [DisplayName("Seed Voxel X")]
        [Category("Seed")]
        [Browsable(true)]
	    [Description("Seed voxel X position.")]
        public int TPX
	    {
	        get => tpX;
	        set
	        {
	            // Negative values are ignored and do not invalidate the node, which keeps the seed
	            // non-negative before the uint casts in ITKFilter. TPY and TPZ follow the same
	            // rule.
	            if (value >= 0)
	            {
	                tpX = value;
	                Invalidate();
	            }
	        }
	    }

        /// <summary>
        /// Seed voxel Y position.
        /// </summary>
        [DisplayName("Seed Voxel Y")]
        [Category("Seed")]
        [Browsable(true)]
        [Description("Seed voxel Y position.")]
        public int TPY
        {
            get => tpY;
            set
            {
                if (value >= 0)
                {
                    tpY = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Seed voxel Z position.
        /// </summary>
        [DisplayName("Seed Voxel Z")]
        [Category("Seed")]
        [Browsable(true)]
        [Description("Seed voxel Z position.")]
        public int TPZ
        {
            get => tpZ;
            set
            {
                if (value >= 0)
                {
                    tpZ = value;
                    Invalidate();
                }
            }
        }

        [DisplayName("Set Infinity To")]
        [Category("Result")]
        [Browsable(true)]
        [Description("If the algorithm is stopped early, voxels which have not been reached by the fast marching front will have value Inf. This can be difficult to visualise, therefore choose an appropriate value to be assigned to Inf voxels.")]
        public float InfNum
        {
            get => infNum;
            set
            {
                infNum = value;
                Invalidate();
            }
        }

        public NodeFastMarching()
		{
			Name = "Fast Marching";
			ToolTip = "Fast marching solves an Eikonal equation where the speed is always non-negative and depends on the position only. Starting from an initial position on the front, fast marching systematically moves the front forward one grid point at a time.";
			NodeVersion = "1.0";
			AddOutput<Image4DFloat>("Output");

		    AddInput<Image4DFloat>("Image");
            AddInputOptional<Image4DBool>("Seed Mask");

            AllowInMenu = false;
			References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
		}

		public override void Evaluate()
		{
		    var inputArrayImage4D = Inputs["Image"].GetValue<Image4DFloat>();
            Outputs["Output"].SetValue(ITKFilter(inputArrayImage4D));

    		SetAllOutputsReady();
		}

		/// <summary>
		/// Computes the filter for the given image volume.
		/// </summary>
		/// <param name="inputImage"></param>
		/// <returns></returns>
		private Image4DFloat ITKFilter(Image4DFloat inputImage)
	    {
	        var Filter = new itk.simple.FastMarchingImageFilter();

            // Seed points are added once to the shared filter, so every frame is marched from the
            // same seeds.
            if (!Inputs["Seed Mask"].HasConnectedNodes())
	        {
                Filter.AddTrialPoint(new itk.simple.VectorUInt32(new uint[]{(uint)tpX , (uint)tpY , (uint)tpZ}));

            }
	        else
	        {
	            var seedImage = Inputs["Seed Mask"].GetValue<Image4DBool>();

	            // Every voxel where the mask is true becomes a trial point.
	            for (int x = 0; x < seedImage.SizeX; x++)
                for (int y = 0; y < seedImage.SizeY; y++)
                for (int z = 0; z < seedImage.SizeZ; z++)
	            {
	                if (seedImage[x, y, z])
	                {
	                    Filter.AddTrialPoint(new itk.simple.VectorUInt32(new uint[] { (uint)x, (uint)y, (uint)z }));
	                }
	            }
	        }

            // algorithm can be terminated early by setting an appropriate stopping value. The algorithm terminates when the current
            // arrival time being processed is greater than the stopping value.
	        Filter.SetStoppingValue(st);
	        
            // Load image
            var itkImages = new List<itk.simple.Image>();
	        var resultImageITK = new List<itk.simple.Image>();
            var aborted = false;
            int total = inputImage.SizeT;
            // Each frame gets an equal share of 100 percent; with 4 frames the share is 25.
            double percentage = 100d / total;
            int n = 0;

			string exceptionMessage = null;

            for (int t = 0; t < inputImage.SizeT; t++)
	        {
	            // All frames are converted to ITK images before any filtering starts.
	            itkImages.Add(inputImage.ToItkImage(t));
	        }
            foreach (var image in itkImages)
            {

				// The run is executed inside a thread to allow the node to be aborted while the filter executes.
				Thread run = new Thread(() =>
	            {
		            try
		            {
			            // Execute filter
			            resultImageITK.Add(Filter.Execute(image));
		            }
		            catch (Exception e)
		            {
			            exceptionMessage = e.Message;
		            }
	            });
	            
                run.Start();
                while (run.IsAlive)
                {
                    Thread.Sleep(20);

                    // Overall progress is the current frame's filter progress scaled to its share,
                    // plus the shares of the completed frames. With 4 frames and the second frame
                    // half done, this reports 0.5*25 + 1*25 = 37.5.
                    SetRunProgress(Filter.GetProgress() * percentage + n * percentage);
                    // The filter is asked to abort only once. The loop still waits for the worker
                    // thread to end before it breaks out.
                    if (Aborting && !aborted)
                    {
                        aborted = true;
                        Filter.Abort();
                    }
                }

                if (aborted)
                {
                    break;
                }

				// An error from the worker thread is rethrown here with only its message, which
				// ends the run before any later frame starts.
				if (exceptionMessage != null)
				{
					throw new Exception(exceptionMessage);
				}
				// Each frame's thread finishes before the next one starts, so the results are
				// appended in frame order.
				n++;
            }
            var resultImageFinal = new Image4DFloat();
            // After an abort the returned image is a newly constructed Image4DFloat and not the
            // partial results.
            if (!Aborting)
            {
                resultImageFinal = Image4D.CopyVoxelsAsDouble(inputImage, resultImageITK);
            }

            // Replaces both positive and negative infinity in every voxel with InfNum.
            for (int i = 0; i < resultImageFinal.Count; i++)
            {
                if (float.IsInfinity(resultImageFinal[i]))
                {
                    resultImageFinal[i] = this.infNum;
                }
            }
            return resultImageFinal;
        }
	}
}
