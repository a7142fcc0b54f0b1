using Mice.Types;
using Mice.Utility.Painting;
using Mice.Visualization;
using ColorMap = Mice.Visualization.ColorMap;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;

namespace Mice.Nodes
{
	/// <summary>
	/// A Node for exporting images to digital image files (Bmp, Gif, Jpeg, Png or Tiff).
	/// </summary>
	internal class NodeExportBitmap : AbstractNodeExport
	{
		/// <summary>
		/// The output format of the image.
		/// </summary>
		public enum ExportImageFormat
		{
			/// <summary>
			/// Exports a bitmap as a Bmp image.
			/// </summary>
			Bmp,

			/// <summary>
			/// Exports a bitmap as a Gif image.
			/// </summary>
			Gif,

			/// <summary>
			/// Exports a bitmap as a Jpeg image.
			/// </summary>
			Jpeg,

			/// <summary>
			/// Exports a bitmap as a Png image.
			/// </summary>
			Png,

			/// <summary>
			/// Exports a bitmap as a Tiff image.
			/// </summary>
			Tiff
		}

		/// <summary>
		/// Format of the image(s).
		/// </summary>
		[DisplayName("Image Format")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Format of the image(s).")]
		public ExportImageFormat Format
		{
			get
			{
				return this.format;
			}
			set
			{
				this.format = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Set the file name prefix. This string will be added to beginning of the file name(s).
		/// </summary>
		[DisplayName("Image Prefix")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Set the file name prefix. This string will be added to beginning of the file name(s).")]
		public string ImagePrefix
		{
			get
			{
				return this.imagePrefix;
			}
			set
			{
				this.imagePrefix = value.Trim();
				this.Invalidate();
			}
		}

		/// <summary>
		/// Set the quality of the output JPEG.
		/// </summary>
		[DisplayName("JPEG Quality %")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Set the quality of the output JPEG.")]
		public int Quality
		{
			get
			{
				return this.quality;
			}
			set
			{
				// Quality is clamped to 1..100, the range passed to the JPEG encoder's quality
				// parameter.
				if (value < 1)
				{
					value = 1;
				}
				if (value > 100)
				{
					value = 100;
				}
				this.quality = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Export only the middle slice in the stack.
		/// </summary>
		[DisplayName("Single Slice Preview")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Export only the middle slice in the stack.")]
		public bool SSPre
		{
			get
			{
				return this.ssPre;
			}
			set
			{
				this.ssPre = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Select the colormap of the exported image.
		/// </summary>
		[DisplayName("Colormap")]
		[Category("Window")]
		[Browsable(true)]
		[Description("Select the colormap of the exported image.")]
		public ColorMap.ColorMapEnum CTF
		{
			get
			{
				return this.ctf;
			}
			set
			{
				this.ctf = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// If selected, the image intensity min and max bounds will be the min and max of the image.
		/// </summary>
		[DisplayName("Full Range Window")]
		[Category("Window")]
		[Browsable(true)]
		[Description("If selected, the image intensity min and max bounds will be the min and max of the image.")]
		public bool FRWin
		{
			get
			{
				return this.frWin;
			}
			set
			{
				this.frWin = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// Set the intensity min (applies only if the Full range window option is false).
		/// </summary>
		[DisplayName("Window Min")]
		[Category("Window")]
		[Browsable(true)]
		[Description("Set the intensity min (applies only if the Full range window option is false).")]
		public float WinMin
		{
			get
			{
				return this.winMin;
			}
			set
			{
				// WinMin must stay strictly below WinMax; a value at or above the current max is
				// dropped silently and the old min kept.
				if (value < this.winMax)
				{
					this.winMin = value;
					this.Invalidate();
				}
			}
		}

		private float winMax = 100;

		/// <summary>
		/// Set the intensity max (applies only if the Full range window option is false).
		/// </summary>
		[DisplayName("Window Max")]
		[Category("Window")]
		[Browsable(true)]
		[Description("Set the intensity max (applies only if the Full range window option is false).")]
		public float WinMax
		{
			get
			{
				return this.winMax;
			}
			set
			{
				// WinMax must stay strictly above WinMin; a value at or below the current min is
				// ignored.
				if (value > this.winMin)
				{
					this.winMax = value;
					this.Invalidate();
				}
			}
		}

		private ExportImageFormat format;
		private string imagePrefix;
		private int quality;
		private bool ssPre;
		private ColorMap.ColorMapEnum ctf;
		private bool frWin;
		private float winMin;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeExportBitmap"/> class.
		/// </summary>
		public NodeExportBitmap()
		{
			this.Name = "Image";
			this.NodeVersion = "0.1";
			this.ToolTip = "Exports the Image to a digital image without metadata.";

			this.AddInputMulti<Mice.Types.Image4DFloat>("In");

			this.imagePrefix = "Image";
			this.Format = ExportImageFormat.Jpeg;
			this.CTF = Visualization.ColorMap.ColorMapEnum.Gray;
			this.Quality = 95;
			this.ssPre = false;
			this.FRWin = true;

			this.Redraw();
		}

		/// <summary>
		/// Evaluates the node.
		/// </summary>
		public override void Evaluate()
		{
			if (!Directory.Exists(this.OutPath))
			{
				Directory.CreateDirectory(this.OutPath);
			}

			// An all-blank prefix is rejected, so file names never start with a bare space.
			this.imagePrefix = this.imagePrefix.Trim();

			if (this.imagePrefix == string.Empty)
			{
				throw new Exception("Please enter image prefix.");
			}

			var images = Inputs["In"].GetValues<Image4DFloat>();
			this.SetMaxProgressSteps(images.Count);

			foreach (var image in images)
			{
				if (this.ssPre)
				{
					// Abort is checked before each slice, so images already written stay on disk
					// and later ones are skipped without a progress step.
					if (this.Aborting)
					{
						return;
					}
					Bitmap bm = null;
					// Middle slice by floor: SizeZ 5 gives index 2, SizeZ 4 gives index 2 as well.
					var midSlice = (int)Math.Floor(image.SizeZ / 2.0);
					// Full range uses the image's own min and max; otherwise the WinMin/WinMax
					// window is applied.
					if (this.FRWin)
					{
						bm = BitmapHelper.GetBitmap(image, midSlice, ColorMap.GetMap(this.CTF));
					}
					else
					{
						bm = BitmapHelper.GetBitmap(image, midSlice, this.winMin, this.winMax, ColorMap.GetMap(this.CTF));
					}

					if (this.Format == ExportImageFormat.Jpeg)
					{
						this.SaveJPEG(bm, Path.Combine(this.OutPath, this.imagePrefix + " " + image.Name + ".jpg"));
					}
					else
					{
						// The name ends in a dot; Save appends the extension for the chosen
						// format.
						this.Save(bm, Path.Combine(this.OutPath, this.imagePrefix + " " + image.Name + "."));
					}
					bm.Dispose();
				}
				else
				{
					for (int c = 0; c < image.SizeT; c++)
					{
						for (int k = 0; k < image.SizeZ; k++)
						{
							if (this.Aborting)
							{
								return;
							}
							Bitmap bm = null;
							if (this.FRWin)
							{
								bm = BitmapHelper.GetBitmap(image, k, c, ColorMap.GetMap(this.CTF));
							}
							else
							{
								bm = BitmapHelper.GetBitmap(image, k, c, this.winMin, this.winMax, ColorMap.GetMap(this.CTF));
							}

							if (this.Format == ExportImageFormat.Jpeg)
							{
								// Slice and frame numbers in file names are 1-based: the first
								// slice of the second frame is "S1 T2".
								this.SaveJPEG(bm, Path.Combine(this.OutPath, this.imagePrefix + " " + image.Name + " S" + (k + 1).ToString() + " T" + (c + 1).ToString() + ".jpg"));
							}
							else
							{
								this.Save(bm, Path.Combine(this.OutPath, this.imagePrefix + " " + image.Name + " S" + (k + 1).ToString() + " T" + (c + 1).ToString() + "."));
							}
							bm.Dispose();
						}
					}
				}         
				this.ProgressStep();
			}
		}

		private void Save(Bitmap bmp, string filename)
		{
			switch (this.Format)
			{
				case ExportImageFormat.Bmp:
					// Any ".bmp" already in the name is removed before the extension is appended
					// after the trailing dot.
					bmp.Save(filename.Replace(".bmp", "") + "bmp", ImageFormat.Bmp);
					break;
				case ExportImageFormat.Gif:
					bmp.Save(filename.Replace(".gif", "") + "gif", ImageFormat.Gif);
					break;
				case ExportImageFormat.Png:
					bmp.Save(filename.Replace(".png", "") + "png", ImageFormat.Png);
					break;
				case ExportImageFormat.Tiff:
					bmp.Save(filename.Replace(".tiff", "") + "tiff", ImageFormat.Tiff);
					break;
			}
		}

		private void SaveJPEG(Bitmap bmp, string filename)
		{
			// Get the static ImageCodecInfo
			var codec = GetEncoderInfo("image/jpeg");

			// Create an Encoder object
			var enc = System.Drawing.Imaging.Encoder.Quality;

			// Create an EncoderParameters object
			EncoderParameter encparam;
			var encParams = new EncoderParameters(1);

			// Save with the quality 
			encparam = new EncoderParameter(enc, this.quality);
			// The single encoder parameter carries the clamped Quality as the JPEG compression
			// level.
			encParams.Param[0] = encparam;

			// The existing file is deleted before saving so the encoder writes a new file rather
			// than failing on or mixing with the old one.
			if (File.Exists(filename))
			{
				File.Delete(filename);
			}

			bmp.Save(filename, codec, encParams);
		}

		private static ImageCodecInfo GetEncoderInfo(String mimeType)
		{
			int j;
			var encoders = ImageCodecInfo.GetImageEncoders();
			for (j = 0; j < encoders.Length; ++j)
			{
				if (encoders[j].MimeType == mimeType)
				{
					return encoders[j];
				}
			}
			// Returns null when no encoder has the requested MIME type.
			return null;
		}
	}
}
