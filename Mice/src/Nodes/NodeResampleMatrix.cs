/*
 * Resamples every time frame of a float image to a user-given voxel count per axis while keeping
 * the field of view. ResampleMatrix works out the new voxel size from the old field of view. It
 * then builds a blank ITK reference image that carries the new grid together with the input's
 * position and orientation, and runs ITK's ResampleImageFilter with it on each frame in turn. The
 * method is static and can be called without a node; Evaluate just passes the node's current
 * settings.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using Mice.Types;
using Mice.Utility.ITK;
using MathNet.Numerics;

namespace Mice.Nodes
{
	/// <summary>
	/// Change the matrix size of the input images using interpolation.
	/// </summary>
	internal class NodeResampleMatrix : Node
	{
		/// <summary>
		/// The constructor sets these to 100 and Linear through the properties.
		/// </summary>
		private int matrixSizeX;
		private int matrixSizeY;
		private int matrixSizeZ;
        private ITKEnumHelper.ResampleInterpolatorType interpolator;

        [DisplayName("New Matrix Size X")]
        [Category("Matrix Size")]
        [Browsable(true)]
        [Description("Defines the number of voxels in the x-direction.")]
        public int MatrixSizeX
	    {
	        get => matrixSizeX;
	        set
	        {
	            // Values of zero or less are ignored, so sizes coming from the node are always at
	            // least 1; the node is invalidated either way.
	            if (value > 0)
	            {
	                matrixSizeX = value;
	            }
	            Invalidate();
	        }
	    }

       
        [DisplayName("New Matrix Size Y")]
        [Category("Matrix Size")]
        [Browsable(true)]
        [Description("Defines the number of voxels in the y-direction.")]
        public int MatrixSizeY
        {
            get => matrixSizeY;
            set
            {
                if (value > 0)
                {
                    matrixSizeY = value;
                }
                Invalidate();
            }
        }

        [DisplayName("New Matrix Size Z")]
        [Category("Matrix Size")]
        [Browsable(true)]
        [Description("Defines the number of voxels in the z-direction.")]
        public int MatrixSizeZ
        {
            get => matrixSizeZ;
            set
            {
                if (value > 0)
                {
                    matrixSizeZ = value;
                }
                Invalidate();
            }
        }

        [DisplayName("Interpolator")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Specifies which interpolation method should be used for the resampling. Default is Linear interpolation.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get => interpolator;
            set
            {
                interpolator = value;
                Invalidate();
            }
        }

        public NodeResampleMatrix()
        {
            Name = "Matrix";
            NodeVersion = "0.1";
            ToolTip = "Change matrix size will resample the input image to a new, user specified matrix size. It will affect the pixel data of the input image.";
            AddOutput<Image4DFloat>("Out");
            AddInput<Image4DFloat>("Image");
            
            // Set through the properties, so the defaults pass the same checks as user input.
            Interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear;
            MatrixSizeX = 100;
            MatrixSizeY = 100;
            MatrixSizeZ = 100;

            References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }


        public override void Evaluate()
		{
            var inputImage = Inputs["Image"].GetValue<Image4DFloat>();

            Outputs["Out"].SetValue(ResampleMatrix(inputImage, matrixSizeX, matrixSizeY, matrixSizeZ, interpolator));

        	SetAllOutputsReady();
		}

		/// <summary>
		/// Computes the filter for the given image.
		/// </summary>
		/// <param name="inputImage"></param>
		/// <param name="matrixSizeX"></param>
		/// <param name="matrixSizeY"></param>
		/// <param name="matrixSizeZ"></param>
		/// <param name="interpolator"></param>
		/// <returns></returns>

        public static Image4DFloat ResampleMatrix(Image4DFloat inputImage, int matrixSizeX, int matrixSizeY, int matrixSizeZ,
            ITKEnumHelper.ResampleInterpolatorType interpolator)
        {
            // Position, VoxelSize, Orientation
            double oldFOVX = inputImage.VoxelSizeX * inputImage.SizeX;
            // The field of view per axis is voxel size times voxel count; for example, 256 voxels
            // of 0.5 mm give 128 mm.
            double oldFOVY = inputImage.VoxelSizeY * inputImage.SizeY;
            double oldFOVZ = inputImage.VoxelSizeZ * inputImage.SizeZ;

            // The new voxel size spreads that field over the new count: 128 mm over 100 voxels
            // gives 1.28 mm, so the extent stays the same.
            double newVoxelSizeX = oldFOVX / matrixSizeX;
            double newVoxelSizeY = oldFOVY / matrixSizeY;
            double newVoxelSizeZ = oldFOVZ / matrixSizeZ;
            
            // Use GCHandle class to pin the memory of the managed object
            GCHandle meConverted = GCHandle.Alloc(new float[matrixSizeX * matrixSizeY * matrixSizeZ], GCHandleType.Pinned);

            // The reference grid takes the new size and spacing but keeps the input's position and
            // orientation, so the origin and axes do not change.
            var matrixSize = new itk.simple.VectorUInt32(new uint[] {(uint) matrixSizeX, (uint) matrixSizeY, (uint) matrixSizeZ });
            var voxelSize = new itk.simple.VectorDouble(new double[] { newVoxelSizeX, newVoxelSizeY, newVoxelSizeZ });
            var position = new itk.simple.VectorDouble(inputImage.Position.ToArray());
            var orientation = new itk.simple.VectorDouble(inputImage.Orientation.ToArrayColumnMajor());

            // The zero-filled buffer only gives the reference image its memory. Through
            // SetReferenceImage the filter takes the output grid from this image, not its voxel
            // values.
            itk.simple.Image referenceImage = itk.simple.SimpleITK.ImportAsFloat(meConverted.AddrOfPinnedObject(), matrixSize, voxelSize, position, orientation);
            referenceImage = new itk.simple.Image(referenceImage);

            // This option is must for giving image buffer ownership to ITK
            referenceImage.MakeUnique();

            // Now unpin the memory so it can be collected
            meConverted.Free();

            // Create the filter
            var Filter = new  itk.simple.ResampleImageFilter();
            // ITKEnumHelper maps the node's enum to the ITK interpolator.
            Filter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
            Filter.SetReferenceImage(referenceImage);
            
            // Load image
            var itkImages = new List<itk.simple.Image>();
            var resultImageITK = new List<itk.simple.Image>();
            int total = itkImages.Count;
            double percentage = 100d/total;
            int n = 0;

            string exceptionMessage = null;

            // Each frame is converted by index before any filtering starts.
            for (int t = 0; t < inputImage.SizeT; t++)
	        {
	            itkImages.Add(inputImage.ToItkImage(t));
	        }
            foreach (var image in itkImages)
            {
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
                
	            // Nothing in this wait loop reports progress or reacts to an abort request.
	            while (run.IsAlive)
                {
                    Thread.Sleep(20);
				}

	            // A worker error is rethrown with only its message, which stops the run before any
	            // later frame.
	            if (exceptionMessage != null)
	            {
	                throw new Exception(exceptionMessage);
	            }
	            n++;
            }
            var resultImageFinal = new Image4DFloat();
            
            // Results were appended in frame order, because each thread ends before the next one
            // starts.
            return Image4D.CopyVoxels(inputImage, resultImageITK);
        }

       
    }
}
