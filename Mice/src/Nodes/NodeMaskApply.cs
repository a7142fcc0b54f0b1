/*
 * Applies a boolean mask to a float image, keeping voxels where the mask is TRUE and writing VV
 * elsewhere, and can then crop the result to the mask's bounding box. Evaluate accepts either a
 * mask with the image's full 4D size or a single-frame mask that is reused for every frame. When
 * CI is set, the box comes from the union of all mask frames or from one chosen frame. A new,
 * smaller image is then built, positioned at the centre of the box's first voxel.
 */
using System;
using System.ComponentModel;
using Mice.Types;

namespace Mice.Nodes
{
    internal class NodeMaskApply : Node
    {
        private bool ci;
        private FType frameType;
        /// <summary>
        /// sFrame is 1-based and defaults to the first frame; it is shifted down by one when
        /// indexing the mask.
        /// </summary>
        private int sFrame = 1;
        private float vv;

        [DisplayName("Crop Image to Mask Bounds")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Crops the resulting image size to the bounds of the mask.")]
        public bool CI
        {
            get { return ci; }
            set
            {
                ci = value;
                Invalidate();
            }
        }

        [DisplayName("Use Frame")]
        [Category("Time Series")]
        [Browsable(true)]
        [Description("If crop Image is true, select Largest to crop to the combined bounding box of all frames or Selected to crop to a specific frame.")]
        public FType FrameType
        {
            get { return frameType; }
            set
            {
                frameType = value;
                Invalidate();
            }
        }

        [DisplayName("Specific Frame")]
        [Category("Time Series")]
        [Browsable(true)]
        [Description("If crop image is true and a selected frame is used for cropping, select the frame.")]
        public int SFrame
        {
            get { return sFrame; }
            set
            {
                sFrame = value;
                Invalidate();
            }
        }

        [DisplayName("Masked Voxel Value")]
        [Category("Node")]
        [Browsable(true)]
        [Description("Voxels in the resulting image where the mask is FALSE will be set to this value.")]
        public float VV
        {
            get { return vv; }
            set
            {
                vv = value;
                Invalidate();
            }
        }

        public NodeMaskApply()
        {
            Name = "Apply Mask";
            NodeVersion = "0.1";

            ToolTip = "Apply a mask to an image. TRUE values will be kept, FALSE values will be set to a specified value.";

            AddOutput<Image4DFloat>("Result");
            AddInput<Image4DFloat>("Image");
            AddInput<Image4DBool>("Mask");

        }

        public override void Evaluate()
        {
            // Only values below 1 are rejected here, and the check runs before any input is read.
            if (ci && frameType == FType.Selected && sFrame < 1)
            {
                throw new Exception("The selected frame is not valid.");
            }

            Image4DFloat image = Inputs["Image"].GetValue<Image4DFloat>();
            // result starts as an empty copy with the image's geometry and is filled by one of the
            // branches below.
            Image4DFloat result = image.CloneEmpty();
            SetMaxProgressSteps(image.SizeX);
            Image4DBool mask = Inputs["Mask"].GetValue<Image4DBool>();

            if (!mask.IsSizeCompatible3D(image))
            {
                throw new Exception("Matrix sizes are not compatible.");
            }

            // A mask with the same 4D size is applied element by element, so each frame uses its
            // own mask frame.
            if (mask.IsSizeCompatible4D(image))
            {
                for (int i = 0; i < image.Count; i++)
                {
                    if (mask[i])
                    {
                        result[i] = image[i];
                    }
                    else
                    {
                        result[i] = vv;
                    }

                    if (Aborting)
                    {
                        break;
                    }
                }
            }
            else if (mask.SizeT == 1)
            {
                // A single-frame mask is reused for every frame: GetFirstIndexFrame gives the
                // linear index where frame i starts, so j + offset addresses mask voxel j within
                // that frame.
                for (int i = 0; i < image.SizeT; i++)
                {
                    int offset = image.GetFirstIndexFrame(i);
                    for (int j = 0; j < mask.Count; j++)
                    {
                        if (mask[j])
                        {
                            result[j + offset] = image[j + offset];
                        }
                        else
                        {
                            result[j + offset] = vv;
                        }
                    }
                }
            }
            else
            {
                throw new Exception("Matrix sizes are not compatible.");
            }

            if (CI)
            {
                // The bounding box grows with each TRUE voxel passed to ProcessPoint; counter only
                // records whether any voxel was found.
                BoundingBox BB = new BoundingBox();
                int counter = 0;

                for (int x = 0; x < mask.SizeX; x++)
                {
                    for (int y = 0; y < mask.SizeY; y++)
                    {
                        for (int z = 0; z < mask.SizeZ; z++)
                        {
                            // Largest takes the union over all frames, so a voxel TRUE in any
                            // frame widens the box; Selected looks only at frame sFrame - 1.
                            if (frameType == FType.Largest)
                            {
                                for (int t = 0; t < mask.SizeT; t++)
                                {
                                    if (mask[x, y, z, t])
                                    {
                                        BB.ProcessPoint(x, y, z);
                                        counter++;
                                    }
                                }
                            }
                            else
                            {
                                if (mask[x, y, z, sFrame - 1])
                                {
                                    BB.ProcessPoint(x, y, z);
                                    counter++;
                                }
                            }
                        }
                    }
                }

                if (counter == 0)
                {
                    throw new Exception("Mask is empty.");
                }
                else
                {
                    // Bounds are inclusive, so each size is max - min + 1; for example, XMin 3 and
                    // XMax 7 give 5 columns.
                    int sizeX = (int)(BB.XMax - BB.XMin) + 1;
                    int sizeY = (int)(BB.YMax - BB.YMin) + 1;
                    int sizeZ = (int)(BB.ZMax - BB.ZMin) + 1;
                    // The centre of the box's minimum-corner voxel is passed to CreateEmpty
                    // together with the original voxel sizes, orientation, metadata and time
                    // offsets, so only the extent and position differ.
                    LinearAlgebra.Vector3 newCenterOfVoxel = mask.GetCenterOfVoxel((int)BB.XMin, (int)BB.YMin, (int)BB.ZMin);

                    Image4DFloat newImage = Image4DFloat.CreateEmpty(result.Name, sizeX, sizeY, sizeZ, result.SizeT, result.VoxelSizeX, result.VoxelSizeY, result.VoxelSizeZ, newCenterOfVoxel, result.Orientation, result.Metadata, result.TimeOffset);
                    for (int x = (int)BB.XMin; x <= (int)BB.XMax; x++)
                    {
                        for (int y = (int)BB.YMin; y <= (int)BB.YMax; y++)
                        {
                            for (int z = (int)BB.ZMin; z <= (int)BB.ZMax; z++)
                            {
                                for (int t = 0; t < newImage.SizeT; t++)
                                {
                                    // Subtracting the box minimum gives the target index; for
                                    // example, x = 5 with XMin 3 goes to column 2. Every frame is
                                    // copied, whichever frame type set the box.
                                    newImage[x - (int)BB.XMin, y - (int)BB.YMin, z - (int)BB.ZMin, t] = result[x, y, z, t];
                                }
                            }
                        }
                    }
                    result = newImage;
                }
            }

            Outputs["Result"].SetValue(result);
            SetAllOutputsReady();
        }

        /// <summary>
        /// Largest crops to the box over all frames; Selected crops to the box of frame SFrame.
        /// </summary>
        protected internal enum FType
        {
            Largest, Selected
        }
    }
}
