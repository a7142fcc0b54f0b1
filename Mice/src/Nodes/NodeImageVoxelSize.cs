/*
 * Replaces the voxel size of one or more 4D float images, leaving the voxel data alone, with
 * either manually entered X/Y/Z sizes or the sizes of a reference image. NumImages and UseRI
 * rebuild the ports via UpdateIO, and Evaluate first checks the manual sizes, then clones each
 * numbered image input, sets its voxel size and sends the clones to the numbered outputs in input
 * order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
	class NodeImageVoxelSize : Node
	{
		private bool useRI = false;
		private double voxelSizeX;
		private double voxelSizeY;
		private double voxelSizeZ;
		private int numImages = 1;

		[DisplayName("Number of Images"), Category("Input"), Browsable(true), Description("Specifies the number of input images to change voxel size on.")]
		public int NumImages
		{
			get => numImages;
			set
            {
				// Counts below 1 are ignored, keeping the previous count and ports.
				if (value > 0)
                {
					numImages = value;
					UpdateIO();
					Invalidate();
				}
            }
		}
		[DisplayName("Use Reference Image"), Category("Input"), Browsable(true), Description("Adds an input for a reference image. The voxel size of the reference image will be copied to all input images.")]
		public bool UseRI
		{
			get => useRI; 
			set
			{ 
				useRI = value;
				UpdateIO();
				Invalidate();
			}
		}
		[DisplayName("Voxel Size X"), Category("Voxel Size"), Browsable(true), Description("Defines the physical voxel size in the x-direction.")]
		public double VoxelSizeX
		{
			get => voxelSizeX; 
			set
			{
				voxelSizeX = value;
				Invalidate();
			}
		}
		[DisplayName("Voxel Size Y"), Category("Voxel Size"), Browsable(true), Description("Defines the physical voxel size in the y-direction.")]
		public double VoxelSizeY
		{
			get => voxelSizeY; 
			set
			{ 
				voxelSizeY = value;
				Invalidate();
			}
		}
		[DisplayName("Voxel Size Z"), Category("Voxel Size"), Browsable(true), Description("Defines the physical voxel size in the z-direction.")]
		public double VoxelSizeZ
		{
			get => voxelSizeZ; 
			set
			{ 
				voxelSizeZ = value;
				Invalidate();
			}
		}
		public NodeImageVoxelSize()
		{
			Name = "Voxel Size";

			NodeVersion = "0.1";

			ToolTip = "Change the voxel size of the input image, either to a manually defined voxel size or to the voxel size of a reference image. It will not affect the pixel data of the image.";

			// Defaults of 1.0 pass the positivity check in Evaluate; left at the field default of
			// 0 the node would throw there.
			VoxelSizeX = 1.0;
			VoxelSizeY = 1.0;
			VoxelSizeZ = 1.0;

			UpdateIO();
		}

		void UpdateIO()
		{
			RemoveAllIO();
			if (useRI)
				this.AddInput<Image4DFloat>("Reference");
			for (int i = 1; i <= numImages; i++)
			{
				this.AddNumberedInput<Image4DFloat>("Image", i);
				this.AddNumberedOutput<Image4DFloat>("Out", i);
			}
			AddFieldInputs();
		}

		public override void Evaluate()
		{
			// All three manual sizes must be positive; this check runs before any input is read
			// and also in reference mode, where the manual values are not used, so a zero manual
			// size stops the node even then.
			if (VoxelSizeX <= 0 | VoxelSizeY <= 0 | VoxelSizeZ <= 0)
				throw new Exception("Voxel size can only be positive.");
			List<Image4DFloat> inputImages = new List<Image4DFloat>();
			foreach (NodeIO io in Inputs.Values)
			{
				if (io.Name.Contains("Image"))
				{
					// Cloning lets SetVoxelSize change the clone and not the object held by the
					// input.
					inputImages.Add((io.GetValue<Image4DFloat>()).Clone());
				}
			}
			if (!useRI)
			{
				foreach (Image4DFloat im in inputImages)
				{
					im.SetVoxelSize(VoxelSizeX, VoxelSizeY, VoxelSizeZ);
				}
			}
			else
			{
				Image4DFloat referenceImage = Inputs["Reference"].GetValue<Image4DFloat>();
				foreach (Image4DFloat im in inputImages)
				{
					// The reference's sizes are copied as they are; the positivity check above
					// does not look at them.
					im.SetVoxelSize(referenceImage.VoxelSizeX, referenceImage.VoxelSizeY, referenceImage.VoxelSizeZ);
				}
			}
			// Output i gets the i-th cloned image.
			for (int i = 1; i <= inputImages.Count; i++)
				GetNumberedOutput("Out", i).SetValue(inputImages[i - 1]);
			SetAllOutputsReady();
		}
	}
}
