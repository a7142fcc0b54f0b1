/*
 * Reads a NIfTI file with SimpleITK as 32-bit float voxels, flips it along its second axis and
 * puts the result on the "Image" output as a 4D float image. Any image that is not 4D is flipped
 * in one pass; a 4D image is first copied into an Image4DFloat, split into one ITK image per time
 * point, flipped one by one and copied back. If a JSON file with the same base name sits next to
 * it, its metadata is read using the time-point count and attached.
 */
using Mice.Types;
using Mice.Utility.IO;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using sitk = itk.simple;

namespace Mice.Nodes
{
	class NodeReadNifti : Node
	{
		private string file;
		private bool setNewName = false;
		private string newName;

		[Category("NIfTI Reader"), Browsable(true), ReadOnly(false)]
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
		public NodeReadNifti()
		{
			Name = "NIfTI";
			AllowInMenu = false;

			NodeVersion = "0.1";
			NodeType = NodeTypes.Import;
			newName = "";

			this.AddOutput<Image4DFloat>("Image");

			FillColor = Color.FromArgb(78, 94, 53);
			Redraw();
			References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
			References.Add("\"Neuroimaging Informatics Technology Initiative\" nifti.nimh.nih.gov");
		}

		public override void Evaluate()
		{
			Process();
			SetAllOutputsReady();
		}

		private void Process()
		{
			string name = "";
			var filename = file;
			// Both extensions are stripped before .json is added, e.g. scan.nii.gz gives
			// scan.json.
			var jsonFile = file.Replace(".nii", "").Replace(".gz", "") + ".json";
			FileInfo info = new FileInfo(filename);
			if (setNewName)
			{
				// A requested new name must be non-empty, or the node throws.
				if (NewName == "" || NewName == null)
					throw new Exception("New name not set.");
				name = NewName;
			}
			else
            {
				// The file name up to its first dot is used, e.g. scan.nii.gz becomes scan.
				name = info.Name.Split('.')[0];
			}
			// This 10x10 placeholder only supplies the name for CopyVoxels.
			var image = Image4DFloat.CreateEmpty(name, 10, 10);
			var itk = sitk.SimpleITK.ReadImage(filename, sitk.PixelIDValueEnum.sitkFloat32, "NiftiImageIO");
			sitk.FlipImageFilter flip = new sitk.FlipImageFilter();
			// Only axis index 1 is flipped, since the boolean vector lists the axes in X, Y, Z
			// order, and with FlipAboutOrigin false the flip is not taken about the physical
			// origin.
			flip.SetFlipAboutOrigin(false);
			flip.SetFlipAxes(new sitk.VectorBool(new bool[] { false, true, false }));
			if (itk.GetDimension() != 4)
			{
				// Any failure in the flip or the copy is passed on to the caller.
				itk = flip.Execute(itk);
				image = Image4D.CopyVoxels(image, itk);
			}
			else
			{
				var tempIm = Image4D.CopyVoxels(image, itk);
				List<sitk.Image> ims = new List<sitk.Image>();
				List<sitk.Image> flipIm = new List<sitk.Image>();
				// Each time point i is pulled out as its own ITK image so the flip can be applied
				// to every volume.
				for (int i = 0; i < tempIm.SizeT; i++)
				{
					ims.Add(tempIm.ToItkImage(i));
				}
				foreach (var im in ims)
				{
					flipIm.Add(flip.Execute(im));
				}
				// The flipped volumes are copied back into tempIm's layout in list order, one per
				// time point.
				image = Image4D.CopyVoxels(tempIm, flipIm);
			}
			if (System.IO.File.Exists(jsonFile))
			{
				// The time-point count is passed so the metadata can be read against the number of
				// volumes in the image.
				image.Metadata = Utility.IO.MetaData.MetaDataJSON.Read(jsonFile, image.SizeT);
			}
			Outputs["Image"].SetValue(image);
			
		}
	}
}
