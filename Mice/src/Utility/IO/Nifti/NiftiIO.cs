/*
 * Reads and writes NIfTI files through SimpleITK, with an optional JSON sidecar for metadata. Both
 * directions flip the second image axis, frame by frame for multi-frame data, so the flip on read
 * undoes the flip on write. The sidecar shares the base file name and is loaded with the frame
 * count of the image just read.
 */
using Mice.Types;
using Mice.Utility.IO.MetaData;
using System;
using System.Collections.Generic;
using System.IO;

namespace Mice.Utility.IO.Nifti
{
    internal static class NiftiIO
    {
        public static void Write(string filename, Image4DFloat image, bool compress, bool metadata)
        {
            // The extension is appended here, so filename should come without one.
            string ext = compress ? ".nii.gz" : ".nii";
            itk.simple.Image img = image.ToItkImage();

            itk.simple.FlipImageFilter flipItkImageFilter = new itk.simple.FlipImageFilter();
            flipItkImageFilter.SetFlipAboutOrigin(false);
            // Only the second axis is flipped, about the image centre rather than the origin,
            // since SetFlipAboutOrigin is false.
            flipItkImageFilter.SetFlipAxes(new itk.simple.VectorBool(new bool[] { false, true, false }));
            

            // A failed flip on a single frame is passed on to the caller, and nothing is written.
            if (image.SizeT == 1)
            {
                img = flipItkImageFilter.Execute(img);
            }
            else
            {
                // Each frame is flipped as its own image, and the results are joined again with
                // Image4D.CopyVoxels before writing.
                List<itk.simple.Image> itkImages = new List<itk.simple.Image>();
                List<itk.simple.Image> flippedImages = new List<itk.simple.Image>();

                for (int t = 0; t < image.SizeT; t++)
                {
                    itkImages.Add(image.ToItkImage(t));
                }

                foreach (var item in itkImages)
                {
                    flippedImages.Add(flipItkImageFilter.Execute(item));
                }

                img = Image4D.CopyVoxels(image, flippedImages).ToItkImage();

            }
            

            // The third argument turns compression on, matching the .nii.gz extension.
            itk.simple.SimpleITK.WriteImage(img, filename + ext, compress);

            if(metadata)
            {
                // The sidecar is filename plus ".json", the name Read looks for.
                MetaDataJSON.Write(image.Metadata, filename + ".json");
            }
        }

        public static Image4D Read(string filename)
        {
            // Every ".nii" and ".gz" in the path is removed, so "scan.nii.gz" and "scan.nii" both
            // map to "scan.json".
            string jsonFilename = filename.Replace(".nii", "").Replace(".gz", "") + ".json";

            // The image name is the file name up to its first dot, such as "scan" for
            // "scan.nii.gz".
            Image4DFloat image = Image4DFloat.CreateEmpty(new FileInfo(filename).Name.Split('.')[0], 10, 10);

            // Voxels are read as 32-bit floats, with the NIfTI reader named explicitly.
            itk.simple.Image image2 = itk.simple.SimpleITK.ReadImage(filename,itk.simple.PixelIDValueEnum.sitkFloat32, "NiftiImageIO");
            itk.simple.FlipImageFilter flipItkImageFilter = new itk.simple.FlipImageFilter();
            flipItkImageFilter.SetFlipAboutOrigin(false);
            flipItkImageFilter.SetFlipAxes(new itk.simple.VectorBool(new bool[] { false, true, false }));
            

            // Any image that is not 4D gets one flip; if the flip or copy fails, the error is
            // passed on to the caller.
            if (image2.GetDimension() != 4)
            {

                image2 = flipItkImageFilter.Execute(image2);
                image = Image4D.CopyVoxels(image, image2);
            }
            else
            {
                // The 4D volume is split into frames, each frame is flipped like a 3D image, and
                // the frames are joined again.
                Image4DFloat im = Image4D.CopyVoxels(image, image2);

                List<itk.simple.Image> itkImages = new List<itk.simple.Image>();
                List<itk.simple.Image> reorientedImages = new List<itk.simple.Image>();
                

                for (int t = 0; t < im.SizeT; t++)
                {
                    itkImages.Add(im.ToItkImage(t));
                }

                foreach (var item in itkImages)
                {
                    reorientedImages.Add(flipItkImageFilter.Execute(item));
                }

                image = Image4D.CopyVoxels(im, reorientedImages);

            }

            if (File.Exists(jsonFilename))
            {

                // The metadata gets one frame per image frame, as MetaDataJSON.Read clones frame 0
                // across them.
                image.Metadata = MetaDataJSON.Read(jsonFilename, image.SizeT);
            }

            return image;
        }
    }
}
