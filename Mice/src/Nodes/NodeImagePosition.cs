/*
 * Sets the spatial position of one or more 4D float images without touching their voxel data,
 * either to a manually entered X/Y/Z coordinate or to the position of a reference image. The
 * NumImages and UseRI setters rebuild the node's inputs and outputs through UpdateIO, so the ports
 * follow those two settings, while the coordinate setters only invalidate the node. Evaluate
 * gathers each input whose name contains "Image", clones it, sets the clone's position, and writes
 * the clones to the numbered "Out" outputs in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
	class NodeImagePosition : Node
	{
		private bool useRI = false;
		private double positionX;
		private double positionY;
		private double positionZ;
		private int numImages = 1;

		[DisplayName("Number of Images"), Category("Input"), Browsable(true), Description("Specifies the number of input images to change position on.")]
		public int NumImages
		{
			get => numImages;
			set
            {
				// Zero or negative counts are silently ignored, keeping the previous count and
				// ports.
				if (value > 0)
                {
					numImages = value;
					UpdateIO();
					Invalidate();
				}
            }
		}
		[DisplayName("Use Reference Image"), Category("Input"), Browsable(true), Description("Adds an input for a reference image. The position of the reference image will be copied to all input images.")]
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
		[DisplayName("Position X (mm)"), Category("Manual Position"), Browsable(true), Description("Defines the physical coordinate of the center of the top left voxel in the image stack in the x-direction.")]
		public double PositionX
		{
			get => positionX; 
			set
			{
				positionX = value;
				Invalidate();
			}
		}
		[DisplayName("Position Y (mm)"), Category("Manual Position"), Browsable(true), Description("Defines the physical coordinate of the center of the top left voxel in the image stack in the y-direction.")]
		public double PositionY
		{
			get => positionY;
			set
			{
				positionY = value;
				Invalidate();
			}
		}
		[DisplayName("Position Z (mm)"), Category("Manual Position"), Browsable(true), Description("Defines the physical coordinate of the center of the top left voxel in the image stack in the z-direction.")]
		public double PositionZ
		{
			get => positionZ;
			set { positionZ = value; Invalidate(); }
		}
		public NodeImagePosition()
		{
			Name = "Position";

			NodeVersion = "0.1";

			ToolTip = "Change the position of the input image, either to a manually defined position or to the position of a reference image. It will not affect the pixel data of the image.";

			PositionX = 0;
			PositionY = 0;
			PositionZ = 0;

			UpdateIO();
		}

		/// <summary>
		/// Clears every input and output, then adds the optional "Reference" input first and one
		/// numbered Image/Out pair per image; for NumImages = 2 that is Image and Out pairs
		/// numbered 1 and 2.
		/// </summary>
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
			List<Image4DFloat> inputImages = new List<Image4DFloat>();
			foreach (NodeIO io in Inputs.Values)
			{
				// The reference input is named "Reference", so this test picks up only the
				// numbered image inputs; each is cloned so SetPosition acts on the clone and not
				// on the object the input holds.
				if (io.Name.Contains("Image"))
				{
					inputImages.Add((io.GetValue<Image4DFloat>()).Clone());
				}
			}
			if (!useRI)
			{
				Vector3 newCenter = new Vector3(PositionX, PositionY, PositionZ);
				foreach (Image4DFloat im in inputImages)
				{
					im.SetPosition(newCenter);
				}
			}
			else
			{
				// In reference mode each image receives the reference's position vector, e.g. a
				// reference at (-120, -80, 40) puts every output at (-120, -80, 40) whatever its
				// previous position was.
				Image4DFloat referenceImage = Inputs["Reference"].GetValue<Image4DFloat>();
				foreach (Image4DFloat im in inputImages)
				{
					im.SetPosition(referenceImage.Position);
				}
			}
			// Outputs are filled in list order, so the i-th collected image goes to output i.
			for (int i = 1; i <= inputImages.Count; i++)
				GetNumberedOutput("Out", i).SetValue(inputImages[i - 1]);
			SetAllOutputsReady();
		}
	}
}
