/*
 * Renders a text string into a fixed-size single-frame float image. The text is drawn with
 * System.Drawing onto a 500x500 bitmap, and the bitmap's red channel is copied into every z slice.
 * The font size, bold style and relative position are node properties that invalidate the node
 * when they change.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Text;

using Mice.Types;
using Mice.LinearAlgebra;
using Mice.Utility.ITK;

namespace Mice.Nodes {
	/// <summary>
	/// Generate text node object.
	/// </summary>
	class NodeImageGenerateText : Node {
		
		// Variables
		private string textString = "";
		/// <summary>
		/// The setter trims the text before storing it.
		/// </summary>
		[DisplayName("Text"), Category("Generate Text"), Browsable(true), Description("Set the text to be rendered.")]
		public string TextString { get { return textString; } set{ textString = value.Trim(); Invalidate(); } }

		private int fontSize = 24;
		[DisplayName("Font Size"), Category("Generate Text"), Browsable(true), Description("Set the text to be rendered.")]
		public int FontSize { get { return fontSize; } set{ fontSize = value; Invalidate(); } }

		private bool bold = false;
		[DisplayName("Bold"), Category("Generate Text"), Browsable(true), Description("Set the text to be rendered.")]
		public bool Bold { get { return bold; } set{ bold = value; Invalidate(); } }

		private float pX = 0F;
		[DisplayName("Position X"), Category("Position"), Browsable(true)]
		public float PX { get { return pX; } set { pX = value; Invalidate(); } }

		private float pY = 0F;
		[DisplayName("Position Y"), Category("Position"), Browsable(true)]
		public float PY { get { return pY; } set { pY = value; Invalidate(); } }
		#region Public Methods
		public NodeImageGenerateText() {
			this.Name = "Generate Test";
			this.NodeVersion = "0.1";
			
			this.AddOutput<Image4DFloat>("Out");
			this.AllowInMenu = false;
		}

		public override void Evaluate() {
			Image4DFloat outputImage = Image4DFloat.CreateEmpty("Test Image", 500, 500, 10, 1, 2, 2, 5, Vector3.Zero, Matrix3.Identity);
			
			// GraphicsUnit.Pixel makes FontSize a height in bitmap pixels rather than points.
			Font newFont = new Font("Arial", FontSize, Bold ? FontStyle.Bold : FontStyle.Regular, GraphicsUnit.Pixel);
			Bitmap bf = new Bitmap(500, 500);
			Graphics grfx = Graphics.FromImage(bf);
			grfx.SmoothingMode = SmoothingMode.AntiAlias;
			grfx.DrawString(this.TextString, newFont, new SolidBrush(Color.White), new PointF(this.PX * bf.Width,PY * bf.Height));
			
			// The loop bounds come from the image, while the pixels are read from the bitmap. Both
			// are 500x500, so every x,y read stays inside the bitmap.
			for(int x = 0; x < outputImage.SizeX; x++) {
				for(int y = 0; y < outputImage.SizeY; y++) {
					// Only the red channel is used. White text gives 255/255 = 1.0, and pixels
					// left untouched on a new bitmap have red 0, which gives 0.0.
					float value = bf.GetPixel(x,y).R / 255.0F;
					
					for(int z = 0; z < outputImage.SizeZ; z++) {
						outputImage[x, y, z] = value;
					}
				}
			}
			
			Outputs["Out"].SetValue(outputImage);
			this.SetAllOutputsReady();
		}
		
		/// <summary>
		/// Throws if a computed value is infinite or NaN.
		/// </summary>
		private void CheckResult(float result) {
			if (float.IsInfinity(result)) {
				throw new Exception("Generates numbers too large to represent with this value type.");
			}

			if (float.IsNaN(result)) {
				throw new Exception("Generates numbers that are not defined.");
			}
		}
		#endregion
	}
}
