/*
 * Resamples every time point of a 4D float image onto a new voxel grid with a user-set spacing in
 * millimetres. Evaluate derives the new grid size from the input's physical extent and builds a
 * blank reference image with that size and spacing plus the input's position and orientation. It
 * hands this image to a SimpleITK ResampleImageFilter. Each 3D volume is then resampled in a
 * worker thread while the node polls for progress and aborts, and the results are copied back into
 * a 4D image on "Out".
 */
using itk.simple;
using Mice.Types;
using Mice.Utility.ITK;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;

namespace Mice.Nodes
{
    class NodeResampleImageResolution : Node
    {
        private double voxelSizeX;
        [System.ComponentModel.DisplayName("New Voxel Size X (mm)")]
        [System.ComponentModel.Category("Voxel Size")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Defines the physical voxel size in the x-direction.")]
        public double VoxelSizeX
        {
            get { return voxelSizeX; }
            // A non-positive value is dropped but Invalidate still runs. The stored size therefore
            // stays positive, which the divisions in Evaluate rely on.
            set { if (value > 0) { voxelSizeX = value; } Invalidate(); }
        }

        private double voxelSizeY;
        [System.ComponentModel.DisplayName("New Voxel Size Y (mm)")]
        [System.ComponentModel.Category("Voxel Size")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Defines the physical voxel size in the y-direction.")]
        public double VoxelSizeY
        {
            get { return voxelSizeY; }
            set { if (value > 0) { voxelSizeY = value; } Invalidate(); }
        }

        private double voxelSizeZ;
        [System.ComponentModel.DisplayName("New Voxel Size Z (mm)")]
        [System.ComponentModel.Category("Voxel Size")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Defines the physical voxel size in the z-direction.")]
        public double VoxelSizeZ
        {
            get { return voxelSizeZ; }
            set { if (value > 0) { voxelSizeZ = value; } Invalidate(); }
        }

        private ITKEnumHelper.ResampleInterpolatorType interpolator;
        [System.ComponentModel.DisplayName("Interpolator")]
        [System.ComponentModel.Category("Node")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies which interpolation method should be used for the resampling. Default is Linear interpolation.")]
        public ITKEnumHelper.ResampleInterpolatorType Interpolator
        {
            get { return interpolator; }
            set { interpolator = value; Invalidate(); }
        }

        public NodeResampleImageResolution()
        {
            Name = "Resolution";
            NodeVersion = "0.1";
            ToolTip = "Change voxel size will resample the input image to a new, user specified voxel size. It will affect the pixel data of the input image.";

            AddOutput<Image4DFloat>("Out");

            AddInput<Image4DFloat>("Image");

            Interpolator = ITKEnumHelper.ResampleInterpolatorType.Linear;
            VoxelSizeX = 1;
            VoxelSizeY = 1;
            VoxelSizeZ = 1;

            References.Add(@"""The Insight Segmentation and Registration Toolkit"" www.itk.org");
        }

        public override void Evaluate()
        {
            Image4DFloat img = Inputs["Image"].GetValue<Image4DFloat>();

            // Physical extent per axis. Example: 100 voxels of 0.5 mm span 50 mm.
            double imageSizeX = img.VoxelSizeX * img.SizeX;
            double imageSizeY = img.VoxelSizeY * img.SizeY;
            double imageSizeZ = img.VoxelSizeZ * img.SizeZ;

            // Ceiling keeps the new grid from being shorter than the old extent: 50 mm at 1.5 mm
            // per voxel is 33.3, which gives 34 voxels.
            uint voxelsX = (uint)Math.Ceiling(imageSizeX / VoxelSizeX);
            uint voxelsY = (uint)Math.Ceiling(imageSizeY / VoxelSizeY);
            uint voxelsZ = (uint)Math.Ceiling(imageSizeZ / VoxelSizeZ);

            // The zero-filled array only supplies pixel memory for the import. It is pinned so its
            // address stays fixed while SimpleITK reads it.
            GCHandle handle = GCHandle.Alloc(new float[voxelsX * voxelsY * voxelsZ], GCHandleType.Pinned);
            Image referenceImage = SimpleITK.ImportAsFloat(handle.AddrOfPinnedObject(),
                new VectorUInt32(new uint[] { voxelsX, voxelsY, voxelsZ }),
                new VectorDouble(new[] { voxelSizeX, voxelSizeY, voxelSizeZ }),
                new VectorDouble(img.Position.ToArray()),
                new VectorDouble(img.Orientation.ToArrayColumnMajor()));
            // Copying the image and calling MakeUnique gives the reference image its own pixel
            // data before handle.Free unpins the managed array.
            referenceImage = new Image(referenceImage);
            referenceImage.MakeUnique();
            handle.Free();

            var resampleFilter = new itk.simple.ResampleImageFilter();
            resampleFilter.SetInterpolator(ITKEnumHelper.ConvertInterpolatorEnum(interpolator));
            // Only the interpolator and the reference image are set, so the output grid's size,
            // spacing, origin and direction all come from referenceImage.
            resampleFilter.SetReferenceImage(referenceImage);

            List<Image> l = new List<Image>();
            var resultImageITK = new List<itk.simple.Image>();

            bool abortted = false;
            int total = img.SizeT;
            double totalStep = 100.0 / total;
            int stepN = 0;
            string exceptionMessage = null;

            for (int t = 0; t < img.SizeT; t++)
            {
                l.Add(img.ToItkImage(t));
            }

            foreach (var image in l)
            {
                var thread = new Thread(() =>
                {
                    try
                    {
                        resultImageITK.Add(resampleFilter.Execute(image));
                    }
                    catch (Exception e)
                    {
                        exceptionMessage = e.Message;
                    }
                });
                thread.Start();
                while (thread.IsAlive)
                {
                    Thread.Sleep(20);

                    SetRunProgress(resampleFilter.GetProgress() * totalStep + stepN * totalStep);

                    if (Aborting)
                    {
                        if (!abortted)
                        {
                            abortted = true;
                            resampleFilter.Abort();
                        }
                    }
                }

                // Abort is checked before errors, so a cancelled run leaves the loop without
                // throwing even if the aborted filter reported an exception.
                if (abortted)
                {
                    break;
                }

                if (exceptionMessage != null)
                {
                    throw new Exception(exceptionMessage);
                }
                stepN++;
            }
            var result = new Image4DFloat();

            if (!Aborting)
            {
                // resultImageITK holds one volume per time point in order, and CopyVoxels pairs
                // them with img.
                result = Image4D.CopyVoxels(img, resultImageITK);
            }

            Outputs["Out"].SetValue(result);

            SetAllOutputsReady();
        }
    }
}
