/*
 * Loads a bitmap file and splits it into four single-slice 4D float images, one per R, G, B and A
 * channel, all with the same size and voxel spacing. Evaluate derives the spacing from the
 * bitmap's resolution and fills every pixel of each channel, either with raw 0 to 255 values or
 * scaled to 0.0 to 1.0 when VR is set.
 */
using Mice.Types;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mice.Nodes
{
	class NodeReadImage : Node
	{
		private string file;
		private bool vr;

		[Category("Image File"), Browsable(true), ReadOnly(false)]
		public FileString File
		{
			get => file;
			set
			{
				file = value;
				Description = file.Split(Path.DirectorySeparatorChar).Last();
				Redraw();
				Invalidate();
			}
		}
		[DisplayName("Value Range 0.0-1.0"), Browsable(true)]
		public bool VR { get => vr; set { vr = value; Invalidate(); } }
		public NodeReadImage()
		{
			Name = "Image";

			AllowInMenu = false;

			NodeVersion = "0.1";
			NodeType = NodeTypes.Import;
			FillColor = Color.FromArgb(78, 94, 53);

			this.AddOutput<Image4DFloat>("R");
			this.AddOutput<Image4DFloat>("G");
			this.AddOutput<Image4DFloat>("B");
			this.AddOutput<Image4DFloat>("A");
			
			Redraw();
		}
		public override void Evaluate()
		{
			SetMaxProgressSteps(1);
			ProgressStep();

			Bitmap bmp = new Bitmap(File);
			FileInfo info = new FileInfo(File);

			// Resolution is in dots per inch, so 25.4 / dpi gives millimetres per pixel, e.g. 96
			// dpi gives about 0.2646 mm; a non-positive resolution falls back to 1.
			double voxelSizeX = bmp.HorizontalResolution > 0 ? 25.4 / bmp.HorizontalResolution : 1;
			double voxelSizeY = bmp.VerticalResolution > 0 ? 25.4 / bmp.VerticalResolution : 1;

			// The red image has the bitmap's width and height, one slice and one time point, a Z
			// spacing of 1, zero position and identity orientation; the other channels copy its
			// layout through CloneEmpty under their own names.
			Image4DFloat imR = Image4DFloat.CreateEmpty(info.Name + " R", bmp.Width, bmp.Height, 1, 1, voxelSizeX, voxelSizeY, 1, LinearAlgebra.Vector3.Zero, LinearAlgebra.Matrix3.Identity);
			Image4DFloat imG = imR.CloneEmpty(info.Name + " G");
			Image4DFloat imB = imR.CloneEmpty(info.Name + " B");
			Image4DFloat imA = imR.CloneEmpty(info.Name + " A");

			Color c = Color.Black;
			if (VR)
            {
				// Pixel (i, j) is column i and row j, so the image's first index runs across the
				// width; dividing by 255 maps e.g. 128 to about 0.502.
				for (int i = 0; i < bmp.Width; i++)
                {
					for (int j = 0; j < bmp.Height; j++)
					{
						c = bmp.GetPixel(i, j);
						imR[i, j] = (float)c.R / 255.0f;
						imG[i, j] = (float)c.G / 255.0f;
						imB[i, j] = (float)c.B / 255.0f;
						imA[i, j] = (float)c.A / 255.0f;
					}
				}
			}
            else
            {
				for (int i = 0; i < bmp.Width; i++)
				{
					for (int j = 0; j < bmp.Height; j++)
					{
						c = bmp.GetPixel(i, j);
						imR[i, j] = (float)c.R;
						imG[i, j] = (float)c.G;
						imB[i, j] = (float)c.B;
						imA[i, j] = (float)c.A;
					}
				}

			}
			Outputs["R"].SetValue(imR);
			Outputs["G"].SetValue(imG);
			Outputs["B"].SetValue(imB);
			Outputs["A"].SetValue(imA);
			SetAllOutputsReady();
		}
	}
}
