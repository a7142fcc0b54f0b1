using Mice.Types;
using System;
using System.ComponentModel;
using System.IO;

namespace Mice.Nodes
{
	/// <summary>
	/// A Node for exporting Image4DFloat data to .mhd image file(s).
	/// </summary>
	internal class NodeExportMHDFloat : AbstractNodeExport
	{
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
		/// Use lossless compression on the output .raw-file. Turn this off for faster exports.
		/// </summary>
		[DisplayName("Compress Image")]
		[Category("Export")]
		[Browsable(true)]
		[Description("Use lossless compression on the output .raw-file. Turn this off for faster exports.")]
		public bool Compress
		{
			get
			{
				return this.compress;
			}
			set
			{
				this.compress = value;
				this.Invalidate();
			}
		}

		/// <summary>
		/// If TRUE, an XML file containing image metadata will be exported.
		/// </summary>
		[DisplayName("Export Metadata")]
		[Category("Export")]
		[Browsable(true)]
		[Description("If TRUE, an XML file containing image metadata will be exported.")]
		public bool Metadata
		{
			get
			{
				return this.metadata;
			}
			set
			{
				this.metadata = value;
				this.Invalidate();
			}
		}

		private string imagePrefix;
		private bool compress;
		private bool metadata;

		/// <summary>
		/// Initializes a new instance of the <see cref="NodeExportMHDFloat"/> class.
		/// </summary>
		public NodeExportMHDFloat()
		{
			this.Name = "MHD";
			this.ToolTip = "Converts and exports all connected images to MHD files. Voxel values will be written as they are with no quantization, this might lead to very large files in some cases.<br><br><b>Note:</b> <i>No DICOM metadata will be written to the MHD file.</i>";
			this.AddInputMulti<Mice.Types.Image4DFloat>("In");

			this.imagePrefix = "Image";

			this.NodeVersion = "0.1";

			this.compress = true;

			// Evaluation of this node is tied to the ExportMHD license feature.
			this.AddLicenseFeature(Rennovia.Licensing.LicenseManager.LicenseFeature.ExportMHD);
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

			string prefix = this.imagePrefix.Trim();
			// A space separates prefix and image name only when a prefix is set, so an empty
			// prefix yields just the image name.
			if (prefix != string.Empty)
			{
				prefix += " ";
			}

			var images = Inputs["In"].GetValues<Image4DFloat>();

			this.SetMaxProgressSteps(images.Count);

			foreach (var image in images)
			{
				// The path carries no extension; the writer is given the base name plus the
				// compress and metadata flags.
				Utility.MHD.MHDParser.Write(image, Path.Combine(this.OutPath, prefix + image.Name), this.compress, this.metadata);
				this.ProgressStep();
			}
		}
	}
}
