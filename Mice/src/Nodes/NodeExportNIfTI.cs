/*
 * Writes every connected image to the output directory as a NIfTI file through SimpleITK,
 * gzip-compressed if chosen and with an optional JSON metadata file beside it. Before writing,
 * each image is flipped along its second axis. Images with more than one time frame are split into
 * single frames, each frame is flipped, and the frames are combined again through
 * Image4D.CopyVoxels. File names are the prefix, a space, then the image name.
 */
using System.Collections.Generic;
using Mice.Types;
using System.ComponentModel;
using itk.simple;
using System.IO;
using Mice.Utility.IO.MetaData;

namespace Mice.Nodes
{
    class NodeExportNIfTI : AbstractNodeExport
    {
        #region Node Properties

        private string imagePrefix;
        [DisplayName("Image Prefix")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Sets the image prefix, this string will be added to beginning of the image name.")]
        public string ImagePrefix
        {
            get
            {
                return imagePrefix;
            }
            set
            {
                // Trim runs on every assignment. Assigning null throws here, so the prefix can
                // never be set to null through the property.
                imagePrefix = value.Trim();
                Invalidate();
            }
        }

        private bool compress;
        [DisplayName("Compress Image")]
        [Category("Export")]
        [Browsable(true)]
        [Description("Copresses the output image without loss of data. Turn this off for faster exports.")]
        public bool Compress
        {
            get
            {
                return compress;
            }
            set
            {
                compress = value;
                Invalidate();
            }
        }

        private bool metadata;
        [DisplayName("Export Metadata")]
        [Category("Export")]
        [Browsable(true)]
        [Description("If set a JSON file containing image metadata will be exported as well.")]
        public bool Metadata
        {
            get
            {
                return metadata;
            }
            set
            {
                metadata = value;
                Invalidate();
            }
        }
        #endregion

        public NodeExportNIfTI() : base()
        {
            Name = "NIfTI";
            ToolTip = "Converts and exports all connected images to NIfTI files.<br><br><b>Note:</b> <i>No DICOM metadata will be written to the file.</i>";
            AddInputMulti<Image4DFloat>("In");
            imagePrefix = "Image";
            NodeVersion = "0.1";
            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
            References.Add("\"Neuroimaging Informatics Technology Initiative\" nifti.nimh.nih.gov");
        }

        public override void Evaluate()
        {
            if (!Directory.Exists(OutPath))
            {
                Directory.CreateDirectory(OutPath);
            }
            // Example: prefix Image and image Brain give "Image Brain.nii". An empty prefix gives
            // "Brain.nii" with no leading space.
            string prefix = imagePrefix.Trim();
            if (prefix != string.Empty)
            {
                prefix += " ";
            }
            string extension = Compress ? ".nii.gz" : ".nii";

            List<Image4DFloat> images = Inputs["In"].GetValues<Image4DFloat>();
            SetMaxProgressSteps(images.Count);
            foreach (Image4DFloat img in images)
            {
                var itkImg = img.ToItkImage();
                FlipImageFilter n = new FlipImageFilter();
                n.SetFlipAboutOrigin(false);
                // Only the second axis is flipped, and it is mirrored in place rather than about
                // the physical origin.
                n.SetFlipAxes(new VectorBool(new[] { false, true, false }));
                if (img.SizeT == 1)
                {
                    try
                    {
                        // If this flip throws, the error is swallowed and the single-frame image
                        // is written unflipped.
                        itkImg = n.Execute(itkImg);
                    }
                    catch
                    {

                    }
                }
                else
                {
                    var frames = new List<Image>();
                    var fixedFrames = new List<Image>();
                    for (int frame = 0; frame < img.SizeT; frame++)
                    {
                        frames.Add(img.ToItkImage(frame));
                    }
                    foreach (var fr in frames)
                    {
                        // Unlike the single-frame case, a failing flip here is not caught and
                        // stops the export.
                        fixedFrames.Add(n.Execute(fr));
                    }
                    itkImg = Image4D.CopyVoxels(img, fixedFrames).ToItkImage();
                }

                // The last argument switches on the writer's compression, which matches the
                // .nii.gz extension chosen above.
                SimpleITK.WriteImage(itkImg, Path.Combine(OutPath, prefix + img.Name + extension), Compress);

                if(Metadata)
                {
                    // The JSON file has the same base name as the image file.
                    MetaDataJSON.Write(img.Metadata, Path.Combine(OutPath, prefix + img.Name + ".json"));
                }
                // Progress moves one step per image, out of the total set before the loop.
                ProgressStep();
            }
        }
    }
}
