/*
 * Resamples two or more image stacks onto one grid that spans all of them and adds their values
 * together. The grid is laid out in the first image's axes with the smallest voxel size of any
 * input on each axis. Paste finds the bounds, Process runs SimpleITK's linear resampler on a
 * worker thread that can be aborted, and Normalize gives a 0 to 1 copy that is used only for the
 * overlap threshold. With FixOverlap set, voxels covered by more than one input are averaged
 * instead of summed. Complex inputs are split into real and imaginary parts, which are pasted
 * separately and recombined.
 */
using System;
using System.Collections.Generic;
using Mice.Utility;
using Mice.LinearAlgebra;
using Mice.Types;
using Mice.Utility.DataManagement;
using itk.simple;

namespace Mice.Nodes
{
    class NodeImagePaste : Node
    {
        protected internal enum ImageType { Image, Complex }
        /// <summary>
        /// Defaults to Image, so the constructor builds float IO.
        /// </summary>
        private ImageType iType;

        #region Parameters
        [System.ComponentModel.DisplayName("Image Type")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The type of image to paste.")]
        public ImageType IType
        {
            get
            {
                return iType;
            }
            set
            {
                // Stored before UpdateIO, which switches on the field to pick the input and output
                // types.
                iType = value;
                Invalidate();
                UpdateIO();
            }
        }

        /// <summary>
        /// When false, every nonzero resampled value is added and overlaps stay summed.
        /// </summary>
        private bool fixOverlap;
        [System.ComponentModel.DisplayName("Use Overlap Average")]
        [System.ComponentModel.Category("Paste")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("In case of overlapping information in two or more image stacks, this option specifies if the information should be averaged instead of added.")]
        public bool FixOverlap
        {
            get { return fixOverlap; }
            set
            {
                fixOverlap = value;
                Invalidate();
            }
        }

        private double threshold;
        [System.ComponentModel.DisplayName("Overlap Norm Threshold")]
        [System.ComponentModel.Category("Paste")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("This option specifies what should constitute information content in images. The maximum pixel value in an image series is 1 and the minimum is 0, and averaging overlapping information will only be performed over this threshold.")]
        public double Threshold
        {
            get { return threshold; }
            set
            {
                // Negative values are ignored. The threshold is compared with each input's
                // normalized 0 to 1 copy, so with averaging on, a value above 1 lets no voxel
                // through.
                if (value >= 0)
                {
                    threshold = value;
                    Invalidate();
                }
            }
        }
        #endregion
        public NodeImagePaste()
        {
            Name = "Image Paste";
            NodeVersion = "0.1";
            ToolTip = "Pastes multiple image stacks or images into one via interpolation. " +
                "The node will find the outer bounds of all input image stacks and construct a matrix covering these bounds " +
                "with voxel sizes of the first image stack. All other image stacks will be resampled into that matrix via linear interpolation.";

            // UpdateIO runs before the other properties are set, using the default Image type.
            UpdateIO();
            FixOverlap = false;
            Threshold = 0;

            References.Add("\"The Insight Segmentation and Registration Toolkit\" www.itk.org");
        }

        private void UpdateIO()
        {
            // A single multi-input named "Paste" receives all stacks.
            RemoveAllIO();
            switch(iType)
            {
                case ImageType.Image:
                    AddOutput<Image4DFloat>("Out");
                    AddInputMulti<Image4DFloat>("Paste");
                    break;
                case ImageType.Complex:
                    AddOutput<Image4DComplex>("Out");
                    AddInputMulti<Image4DComplex>("Paste");
                    break;
            }
            AddFieldInputs();
        }

        public override void Evaluate()
        {

            switch (iType)
            {
                case ImageType.Image:
                    Outputs["Out"].SetValue(Paste(Inputs["Paste"].GetValues<Image4DFloat>()));
                    break;

                case ImageType.Complex:

                    // Each complex input is split into a real clone and an imaginary clone, and
                    // the two lists are pasted one after the other.
                    List<Image4DComplex> complexInput = Inputs["Paste"].GetValues<Image4DComplex>();
                    List<Image4DFloat> complexRealInput = new List<Image4DFloat>();
                    List<Image4DFloat> complexImaginaryInput = new List<Image4DFloat>();
                    foreach (Image4DComplex image in complexInput)
                    {
                        complexRealInput.Add(image.CloneReal());
                        complexImaginaryInput.Add(image.CloneImaginary());
                    }

                    Outputs["Out"].SetValue(
                        NodeComplexGenerateImages.GenerateImages(Paste(complexRealInput), Paste(complexImaginaryInput)));
                    break;
            }
            SetAllOutputsReady();
        }

        private Image4DFloat Paste(List<Image4DFloat> images)
        {
            // Zero or one input throws.
            if(images.Count <= 1)
            {
                throw new Exception("Need at least two images to paste."); 
            }
            BoundingBox bounds = new BoundingBox();
            // Starting at MaxValue lets the first image's voxel sizes replace these minimums.
            double minVoxX = double.MaxValue;
            double minVoxY = double.MaxValue;
            double minVoxZ = double.MaxValue;
            // The output takes the first image's orientation, matching the axes the bounds are
            // measured in.
            Matrix3 orientation = images[0].Orientation;

            // All eight corner voxel centres are added, taken into the first image's axes, because
            // an oblique orientation can put any corner at the extreme of an axis.
            foreach(var image in images)
            {
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(0, 0, 0)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(0, 0, image.SizeZ - 1)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(0, image.SizeY - 1, 0)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(image.SizeX - 1, 0, 0)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(image.SizeX - 1, image.SizeY - 1, 0)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(image.SizeX - 1, 0, image.SizeZ - 1)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(0, image.SizeY - 1, image.SizeZ - 1)));
                bounds.ProcessPoint(images[0].WorldPointToLocal(image.GetCenterOfVoxel(image.SizeX - 1, image.SizeY - 1, image.SizeZ - 1)));

                // The smallest voxel size on each axis becomes the output spacing, so the grid is
                // as fine as the finest input.
                if(image.VoxelSizeX <  minVoxX)
                {
                    minVoxX = image.VoxelSizeX;
                }
                if(image.VoxelSizeY < minVoxY)
                {
                    minVoxY = image.VoxelSizeY;
                }
                if(image.VoxelSizeZ < minVoxZ)
                {
                    minVoxZ = image.VoxelSizeZ;
                }
            }

            // The plus one counts both end voxels. Example: a 100 mm extent with 2 mm voxels gives
            // 51 voxels. Rounding to three decimals first drops the rounding noise of taking the
            // corners into the first image's axes, so 50.9999999 still gives 51. Casting to ushort
            // then truncates the fraction and wraps above 65535.
            double sizeX = ((bounds.XMax - bounds.XMin) / minVoxX) + 1;
            double sizeY = ((bounds.YMax - bounds.YMin) / minVoxY) + 1;
            double sizeZ = ((bounds.ZMax - bounds.ZMin) / minVoxZ) + 1;
            ushort x = (ushort)Math.Round(sizeX, 3);
            ushort y = (ushort)Math.Round(sizeY, 3);
            ushort z = (ushort)Math.Round(sizeZ, 3);


            // The output has a single time point. The local minimum corner is turned back into a
            // world position with the transposed orientation about the first image's position. The
            // first image's name, metadata and time offsets are carried over.
            Image4DFloat output = Image4DFloat.CreateEmpty(images[0].Name, x, y, z, 1, minVoxX, minVoxY, minVoxZ, orientation.Transpose() * (new Vector3(bounds.XMin, bounds.YMin, bounds.ZMin) - images[0].Position) + images[0].Position, orientation, images[0].Metadata, images[0].TimeOffset);

            // Counts how many inputs were added into each output voxel. The count is used only for
            // averaging.
            float[] paste = new float[output.Count];

            // The output grid in ITK form becomes the reference that every input is resampled
            // onto.
            itk.simple.Image outputItk = output.ToItkImage();
            List<itk.simple.Image> itkInput = new List<itk.simple.Image>();
            foreach (var img in images)
            {
                itkInput.Add(img.ToItkImage());
            }
            // One progress step per input.
            SetMaxProgressSteps(itkInput.Count);
            for (int i = 0; i < itkInput.Count; i++)
            {
                Image4DFloat processed = Process(itkInput[i], outputItk, output);
                // The normalized copy is used only for the threshold test, and the raw resampled
                // values are what get added.
                var image4DFloat = Normalize(processed);

                for (int pix = 0; pix < output.Count; pix++)
                {
                    // Voxels that resample to zero, such as those outside an input's extent where
                    // the resampler fills its default value of zero, neither add nor count.
                    if (processed[pix] != 0)
                    {
                        // With averaging off, every nonzero voxel is added. With averaging on,
                        // only voxels whose normalized value reaches Threshold are added.
                        if (!fixOverlap || image4DFloat[pix] >= Threshold)
                        {
                            output[pix] += processed[pix];
                            paste[pix] += 1;
                        }
                    }
                }
                ProgressStep();
            }

            if (fixOverlap)
            {
                for(int i = 0; i < paste.Length; i++)
                {
                    // Example: values 10 and 20 from two inputs give a sum of 30 and a count of 2,
                    // so the voxel becomes 15. Voxels with a count of 0 or 1 are left unchanged.
                    if(paste[i] > 1)
                    {
                        output[i] /= paste[i];
                    }
                }
            }
            return output;
        }

        /// <summary>
        /// Resamples one input onto the output grid with linear interpolation. The filter runs on
        /// its own thread so that this thread can poll for an abort and cancel it; an error or
        /// abort inside the filter is thrown again here.
        /// </summary>
        private Image4DFloat Process(itk.simple.Image image, itk.simple.Image refImage, Image4DFloat refImage4D)
        {
            ResampleImageFilter Filter = new ResampleImageFilter();
            // The reference image fixes the output grid's size, spacing, origin and orientation.
            Filter.SetInterpolator(InterpolatorEnum.sitkLinear);
            Filter.SetReferenceImage(refImage);
            itk.simple.Image result = new itk.simple.Image();

            // The flag ensures Filter.Abort is called only once, however many polls see Aborting.
            bool aborted = false;
            string exceptionMessage = null;
            System.Threading.Thread t = new System.Threading.Thread(() =>
            {
                try
                {
                    result = Filter.Execute(image);
                }
                catch (Exception e)
                {
                    // Only the message is kept. The original exception type is replaced by a plain
                    // Exception when it is thrown again.
                    exceptionMessage = e.Message;
                }
            });
            t.Start();

            // Polls every 20 ms until the worker thread ends, whether it finished, failed or was
            // aborted.
            while (t.IsAlive)
            {
                System.Threading.Thread.Sleep(20);
                if (Aborting && !aborted)
                {
                    aborted = true;

                    Filter.Abort();
                }
            }

            // Read only after the thread has ended, so the worker has finished writing it.
            if (exceptionMessage != null)
            {
                throw new Exception(exceptionMessage);
            }
            // Image4D.CopyVoxels converts the resampled ITK image back to Image4DFloat, using the
            // output image as reference.
            return Image4D.CopyVoxels(refImage4D, result);
        }

        /// <summary>
        /// Rescales values linearly from the image's own minimum and maximum to 0 to 1. For
        /// example, with values from -5 to 15, factor = 1/20, so 5 maps to (5 + 5) × 0.05 = 0.5.
        /// </summary>
        private Image4DFloat Normalize(Image4DFloat image)
        {
            double max = 1;
            double min = 0;
            Image4DFloat result = image.CloneEmpty();

            double range = max - min;
            double maxIm = image.Max();
            double minIm = image.Min();
            double rangeIm = maxIm - minIm;

            double factor = range / rangeIm;

            // Each index writes only its own result element, so the iterations can run in
            // parallel.
            System.Threading.Tasks.Parallel.For(0, image.Count, i =>
            {
                result[i] = (float)((image[i] - minIm) * factor + min);
            });
            return result;
        }
    }
}
