/*
 * Reads an MHD file into one of four image types, chosen by FileType. SetOutputType asks MHDParser
 * for the type stored in the file and, when it gets one, sets FileType, which replaces the node's
 * outputs with a single "Image" output of that type. The constructor does not set FileType, so
 * until it is set the node has no output and Evaluate throws.
 */
using Mice.Types;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;

namespace Mice.Nodes
{
	class NodeReadMHD : Node
	{
		private string file;
		private bool setNewName = false;
		private string newName;
		private Type fileType;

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
		[DisplayName("Set New Image Name"), Category("Change Image Name"), Browsable(true), Description("Should the image get a new name.")]
		public bool SetNewName { get => setNewName; set { setNewName = value; Invalidate(); } }
		[DisplayName("New Name"), Category("Change Image Name"), Browsable(true), Description("New name of the image.")]
		public string NewName { get => newName; set { newName = value; Invalidate(); } }
		[Browsable(false)]
		public Type FileType
        {
			get => fileType;
			set
            {
				// Removing first leaves exactly one "Image" output, matching the newly set type.
				RemoveOutputs();
				AddOutput(new NodeIO("Image", value, this, 1, 1, false));
				fileType = value;
            }
        }
		/// <summary>
		/// Returns false and keeps the current FileType and outputs when the parser reports no type
		/// for the file.
		/// </summary>
		public bool SetOutputType(string filename)
        {
			var type = Utility.MHD.MHDParser.GetImage4DType(filename);
			if (type != null)
            {
				FileType = type;
				return true;
            }
			return false;
        }
		public NodeReadMHD()
		{
			Name = "MHD";

			AllowInMenu = false;

			NodeVersion = "0.1";
			NodeType = NodeTypes.Import;
			FillColor = Color.FromArgb(78, 94, 53);
			newName = "";

			Redraw();
		}
		public override void Evaluate()
		{
			// Each branch reads the file and casts with as to the type FileType names, so the
			// stored value matches the output's declared type; renaming uses NewName as is.
			if (fileType == typeof(Image4DFloat))
            {
				var image = Utility.MHD.MHDParser.Read(File) as Image4DFloat;
				if (setNewName) image.Name = NewName;
				Outputs["Image"].SetValue(image);
			}
			else if (fileType == typeof(Image4DBool))
            {
				var image = Utility.MHD.MHDParser.Read(File) as Image4DBool;
				if (setNewName) image.Name = NewName;
				Outputs["Image"].SetValue(image);
			}
			else if (fileType == typeof(Image4DComplex))
			{
				var image = Utility.MHD.MHDParser.Read(File) as Image4DComplex;
				if (setNewName) image.Name = NewName;
				Outputs["Image"].SetValue(image);
			}
			else if (fileType == typeof(Image4DVector3))
            {
				var image = Utility.MHD.MHDParser.Read(File) as Image4DVector3;
				if (setNewName) image.Name = NewName;
				Outputs["Image"].SetValue(image);
            }
            else
            {
				// Also reached while FileType has never been set and is null.
				throw new Exception("Unknown image type.");
            }

			SetAllOutputsReady();
		}
	}
}
