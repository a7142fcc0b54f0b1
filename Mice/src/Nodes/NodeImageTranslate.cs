/*
 * Moves one or more 4D float images in space by changing only their position: either by a fixed
 * X/Y/Z offset, or relative to a reference image by matching origins or centers. The port layout
 * comes from UpdateIO, which the NumImages and UseRI setters rerun, while TType and the offsets
 * only invalidate the node. Evaluate clones each numbered image input, shifts the clone's position
 * according to the current mode, then hands the clones to the numbered outputs in order.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using Mice.Types;
using Mice.LinearAlgebra;

namespace Mice.Nodes
{
	class NodeImageTranslate : Node
	{
		private bool useRI = false;
		private TranslationType tType;
		private double translateX;
		private double translateY;
		private double translateZ;
		private int numImages = 1;
		/// <summary>
		/// Read only when a reference image is used; manual translation ignores it.
		/// </summary>
		public enum TranslationType
        {
			OriginToOrigin,
			CenterToCenter
		}

		[DisplayName("Number of Images"), Category("Input"), Browsable(true), Description("Specifies the number of input images to change position on.")]
		public int NumImages
		{
			get => numImages;
			set
			{
				// Non-positive counts are ignored and leave the ports as they are.
				if (value > 0)
				{
					numImages = value;
					UpdateIO();
					Invalidate();
				}
			}
		}
		[DisplayName("Use Reference Image"), Category("Input"), Browsable(true), Description("If set the image will be translated to a position relative to a reference image")]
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
		[DisplayName("Reference Translate Type"), Category("Input"), Browsable(true), Description("'Origin To Origin' will move the input image origin (top left voxel) to the origin of the reference image. 'Center To Center' will move the input image center to the center of the reference image.")]
		public TranslationType TType { get => tType; set { tType = value; Invalidate(); } }
		[DisplayName("Translate X (mm)"), Category("Manual Translation"), Browsable(true), Description("Size of translation in the x-direction.")]
		public double TranslateX { get => translateX; set { translateX = value; Invalidate(); } }
		[DisplayName("Translate Y (mm)"), Category("Manual Translation"), Browsable(true), Description("Size of translation in the y-direction.")]
		public double TranslateY { get => translateY; set { translateY = value; Invalidate(); } }
		[DisplayName("Translate Z (mm)"), Category("Manual Translation"), Browsable(true), Description("Size of translation in the z-direction.")]
		public double TranslateZ { get => translateZ; set { translateZ = value; Invalidate(); } }
		public NodeImageTranslate()
		{
			Name = "Translate";

			NodeVersion = "0.1";

			ToolTip = "Translate the input image by either a specified distance or to a position relative to a reference image.";

			TranslateX = 0;
			TranslateY = 0;
			TranslateZ = 0;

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
			List<Image4DFloat> inputImages = new List<Image4DFloat>();
			foreach (NodeIO io in Inputs.Values)
			{
				// Only the numbered image inputs match; "Reference" does not contain "Image" and
				// is read separately below.
				if (io.Name.Contains("Image"))
				{
					inputImages.Add((io.GetValue<Image4DFloat>()).Clone());
				}
			}
			if (!useRI)
			{
				// Manual mode adds the offset to each image's current position, e.g. a position of
				// (10, 20, 0) with Translate X = 5 becomes (15, 20, 0).
				Vector3 translation = new Vector3(TranslateX, TranslateY, TranslateZ);
				foreach (Image4DFloat im in inputImages)
				{
					im.SetPosition(im.Position + translation);
				}
			}
			else
			{ 
				Image4DFloat referenceImage = Inputs["Reference"].GetValue<Image4DFloat>();
				foreach (Image4DFloat im in inputImages)
				{
					switch (tType)
                    {
						case TranslationType.OriginToOrigin:
							// The input's position is replaced by the reference position, so the
							// result does not depend on where the input was.
							im.SetPosition(referenceImage.Position);
							break;
						case TranslationType.CenterToCenter:
							// The difference of centers is added to the input's position: with the
							// reference center at (50, 0, 0) and the input center at (30, 0, 0),
							// dVector is (20, 0, 0) and a position of (0, 0, 0) becomes (20, 0,
							// 0).
							Vector3 dVector = referenceImage.Center - im.Center;
							im.SetPosition(im.Position + dVector);
							break;
					}
				}
			}
			// The i-th cloned image goes to output i.
			for (int i = 1; i <= inputImages.Count; i++)
				GetNumberedOutput("Out", i).SetValue(inputImages[i-1]);
			SetAllOutputsReady();
		}
	}
}
