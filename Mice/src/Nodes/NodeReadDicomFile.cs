/*
 * Reads a single DICOM file and outputs it as an image, an RT structure collection or a
 * registration collection, depending on FileType. FileType starts as Image4DFloat and can be
 * switched through SetOutputType, which maps the file's Modality tag to a type; setting it
 * replaces the node's output with one "File" output of that type. Evaluate opens the file and
 * calls the matching DicomProcessor method; the tag set, private-tag option and renaming apply
 * only to images.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using Dicom;
using Mice.Types;
using Mice.Utility.Dicom;
using Mice.Utility.DataManagement;

namespace Mice.Nodes
{
	class NodeReadDicomFile : Node
	{
		private string file;
		private bool setNewName = false;
		private string newName;
		private DicomTagsSet.DicomTagsSetEnum tagsSet;
		private bool privateTags = false;
		private Type fileType;

		[Category("Folder DICOM Reader"), Browsable(true), ReadOnly(false)]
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
		[DisplayName("Tags"), Category("Metadata"), Browsable(true), ReadOnly(false)]
		public DicomTagsSet.DicomTagsSetEnum TagsSet { get => tagsSet; set { tagsSet = value; Invalidate(); } }

		[DisplayName("Include Private Tags"), Category("Metadata"), Browsable(true), Description("Should private tags be included in the metadata.")]
		public bool PrivateTags { get => privateTags; set { privateTags = value; Invalidate(); } }

		[Browsable(false)]
		public Type FileType
        {
			get => fileType;
			// Outputs are removed and recreated before the field is stored, so the single "File"
			// output carries the newly set type.
			set
            {
				RemoveOutputs();
				AddOutput(new NodeIO("File", value, this, 1, 1, false));
				fileType = value;
            }
        }

		public NodeReadDicomFile()
		{
			Name = "DICOM";

			AllowInMenu = false;

			NodeVersion = "0.1";
			NodeType = NodeTypes.Import;
			FillColor = Color.FromArgb(78, 94, 53);

			FileType = typeof(Image4DFloat);
			newName = "";

			Redraw();
		}

		/// <summary>
		/// Returns false and leaves FileType and the output unchanged when GetMiceType returns
		/// null, including when Modality is absent and is read as an empty string.
		/// </summary>
		public bool SetOutputType(DicomFile file)
        {
			var type = DataManager.GetMiceType(file.Dataset.Get<string>(DicomTag.Modality, ""));
			if (type != null)
            {
				FileType = type;
				return true;
            }
			return false;
        }
		public override void Evaluate()
		{
			// Progress is reported as a single step, taken before any file work.
			SetMaxProgressSteps(1);
			ProgressStep();

			if (fileType == typeof(Image4DFloat))
            {
				var dfile = DicomFile.Open(file);
				// The chosen tag set gets the private-tag option here and is then passed into
				// image processing.
				DicomTagsSet set = DicomTagsSet.GetSet(tagsSet);
				set.AllowPrivate = PrivateTags;
				var image = DicomProcessor.ProcessImage(dfile, this, set);
				// Renaming happens only when requested and then uses NewName as is, including its
				// empty default.
				if (setNewName) image.Name = NewName;
				Outputs["File"].SetValue(image);
			}
			else if (fileType == typeof(RTStructCollection))
            {
				var dfile = DicomFile.Open(file);
				var structures = DicomProcessor.ProcessStructs(dfile, this);
				Log($"Added {structures.RTStructs.Count} structures.");
				Outputs["File"].SetValue(structures);
			}
			else if (fileType == typeof(RegistrationCollection))
            {
				var dfile = DicomFile.Open(file);
				var registrations = DicomProcessor.ProcessRegistrations(dfile);
				Log($"Added {registrations.Registrations.Count} registrations.");
				Outputs["File"].SetValue(registrations);
			}
            else
            {
				// Reached when FileType is a type none of the branches above handle.
				throw new Exception("Unknown type: " + FileType.ToString());
            }

			SetAllOutputsReady();
		}
	}
}
