/*
 * Crops a 4D mask to the smallest box that holds its true voxels. Evaluate first scans every voxel
 * to grow a BoundingBox. The scan uses either the union over all frames (Largest) or one frame
 * chosen by a 1-based number (Selected). It then creates an empty mask of the box's size,
 * positioned at the centre of the box's first source voxel. Finally it copies the box region of
 * every frame into that mask. The single box is applied to all frames, including in Selected mode.
 */
using System.ComponentModel;
using Mice.Types;
using Mice.LinearAlgebra;
using System;

namespace Mice.Nodes
{
    internal class NodeMaskCropToBounds : Node
    {
        /// <summary>
        /// Largest grows the box from true voxels of every frame; Selected grows it from the frame
        /// named by SFrame only.
        /// </summary>
        protected internal enum FType
        {
            Largest,
            Selected
        }
        private FType frameType = FType.Largest;
        /// <summary>
        /// SFrame is 1-based; its setter accepts any value, and Evaluate checks the lower bound
        /// only when Selected is in use.
        /// </summary>
        private int sFrame = 1;

        [DisplayName("Use Frame"),
            Category("Time Series"),
            Browsable(true),
            Description("Set Largest to crop to the combined bounding box of all frames or Selected to crop to a specific frame.")]
        public FType FrameType
        {
            get => frameType;
            set
            {
                frameType = value;
                Invalidate();
            }
        }

        [DisplayName("Specific Frame"),
        Category("Time Series"),
        Browsable(true),
        Description("If a selected frame is used for cropping, select the frame.")]
        public int SFrame
        {
            get => sFrame;
            set
            {
                sFrame = value;
                Invalidate();
            }
        }

        public NodeMaskCropToBounds()
        {
            Name = "Crop To Bounds";
            NodeVersion = "0.1";
            ToolTip = "Crops the output mask dimensions to the bounds of the values that are TRUE in the mask.";

            AddOutput<Image4DBool>("Out");
            AddInput<Image4DBool>("In");
        }

        public override void Evaluate()
        {
            // Frame numbers start at 1, so 0 or a negative frame is rejected before the mask is
            // read.
            if (frameType == FType.Selected & sFrame < 1)
            { throw new Exception("The selected frame is not valid."); }

            Image4DBool mask = Inputs["In"].GetValue<Image4DBool>();
            SetRunProgress(100);

            BoundingBox bounds = new BoundingBox();
            int pointsInMask = 0;
            for (int i = 0; i < mask.SizeX; i++)
            {
                for (int j = 0; j < mask.SizeY; j++)
                {
                    for (int k = 0; k < mask.SizeZ; k++)
                    {
                        // A voxel true in several frames is processed once per frame, so
                        // pointsInMask counts voxel-frame hits; only its zero test is used.
                        if (frameType == FType.Largest)
                        {
                            for (int t = 0; t < mask.SizeT; t++)
                            {
                                if (mask[i, j, k, t])
                                {
                                    bounds.ProcessPoint(i, j, k);
                                    pointsInMask++;
                                }
                            }
                        }
                        else
                        {
                            if (mask[i, j, k, sFrame - 1])
                            {
                                bounds.ProcessPoint(i, j, k);
                                pointsInMask++;
                            }
                        }
                    }
                }
            }

            // An all-false mask, or an all-false selected frame, leaves no bounds to crop to, so
            // this throws.
            if (pointsInMask == 0)
            { throw new Exception("Mask is empty."); }

            // Bounds are inclusive and stored as non-integer values, hence the casts: XMin 3 and
            // XMax 7 give a width of 5.
            int newSX = (int) (bounds.XMax - bounds.XMin) + 1;
            int newSY = (int) (bounds.YMax - bounds.YMin) + 1;
            int newSZ = (int) (bounds.ZMax - bounds.ZMin) + 1;
            // The new image keeps the source's voxel size, orientation, metadata, time offset and
            // frame count; only the size and the position change.
            Vector3 newOrigin = mask.GetCenterOfVoxel((int) bounds.XMin, 
                (int) bounds.YMin, (int) bounds.ZMin);
            Image4DBool output = Image4DBool.CreateEmpty(mask.Name, newSX, newSY, newSZ, mask.SizeT,
                mask.VoxelSizeX, mask.VoxelSizeY, mask.VoxelSizeZ, newOrigin,
                mask.Orientation,
                mask.Metadata,
                mask.TimeOffset);

            for (int i = (int) bounds.XMin; i <= bounds.XMax; i++)
            {
                for (int j = (int) bounds.YMin; j <= bounds.YMax; j++)
                {
                    for (int k = (int) bounds.ZMin; k <= bounds.ZMax; k++)
                    {
                        for (int t = 0; t < mask.SizeT; t++)
                        {
                            // Each source index is shifted by the box minimum: source x = 5 with
                            // XMin = 3 lands at output x = 2.
                            output[i - (int) bounds.XMin, j - (int) bounds.YMin, k - (int) bounds.ZMin, t] = mask[i, j, k, t];
                        }
                    }
                }
            }

            Outputs["Out"].SetValue(output);
            SetAllOutputsReady();
        }
    }
}
