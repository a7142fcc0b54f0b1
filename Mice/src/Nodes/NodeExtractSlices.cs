/*
 * Copies a contiguous range of slices out of a 4D mask, float or complex image along the axis
 * normal to the chosen plane, keeping every time point, and produces a smaller stack. The Image
 * Type property decides which port types UpdateIO builds. Evaluate reads the matching input,
 * orders the two 1-based slice numbers and passes them to the GetSlice overload for that type.
 * Each GetSlice clamps the range to the stack, moves the origin to the first kept slice and copies
 * the voxels, leaving the other two axes untouched.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using static Mice.Types.Image4D;

namespace Mice.Nodes
{
    internal class NodeExtractSlices : Node
    {
        /// <summary>
        /// Selects which Image4D class the ports and the GetSlice overload use: Image4DBool for
        /// Mask, Image4DFloat for Image, Image4DComplex for Complex.
        /// </summary>
        protected internal enum ImageType { Mask = 0, Image = 1, Complex = 2 }

        /// <summary>
        /// Defaults to Image, so the constructor's UpdateIO call builds float ports.
        /// </summary>
        private ImageType iType = ImageType.Image;
        /// <summary>
        /// Plane the slices lie in. XY cuts along z, XZ cuts along y and YZ cuts along x.
        /// </summary>
        private ImagePlane sliceOrient;
        /// <summary>
        /// Slice numbers are 1-based and the setters keep them at 1 or above. Their order is not
        /// enforced here; Evaluate sorts them.
        /// </summary>
        private int setStartSlice = 1;
        private int setEndSlice = 1;

        [System.ComponentModel.DisplayName("Image Type")]
        [System.ComponentModel.Category("Data")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("The type of image to extract slices from.")]
        public ImageType IType
        {
            get { return iType; }
            // Changing the type rebuilds the ports through UpdateIO, because each type needs In
            // and Out ports of a different Image4D class.
            set
            {
                iType = value;
                this.Invalidate();
                this.UpdateIO();
            }
        }
        [System.ComponentModel.DisplayName("Orientation")]
        [System.ComponentModel.Category("Extract Slices")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Specifies the orientation of slices. E.g. if slice orientation is XY, slice extraction will be in the z-direction.")]
        public Image4D.ImagePlane SliceOrient
        {
            get { return sliceOrient; }
            set
            {
                sliceOrient = value;
                this.Invalidate();
            }
        }

        [System.ComponentModel.DisplayName("End Slice")]
        [System.ComponentModel.Category("Extract Slices")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Selects the last slice to be included in the output. If the start slice is larger than the end slice the end slice will be used as start slice. If its larger than the size of stack it will be set to the final slice of the input stack.")]
        public int End
        {
            get { return setEndSlice; }
            // Values below 1 are raised to 1. There is no upper bound here because the stack size
            // is only known at evaluation, where GetSlice clamps it.
            set
            {
                if (value < 1)
                    setEndSlice = 1;
                else
                    setEndSlice = value;
                this.Invalidate();
            }
        }
        [System.ComponentModel.DisplayName("Start Slice")]
        [System.ComponentModel.Category("Extract Slices")]
        [System.ComponentModel.Browsable(true)]
        [System.ComponentModel.Description("Selects the first slice to be included in the output. If the start slice is larger than the end slice the end slice will be used as start slice. If its larger than the size of stack it will be set to the final slice of the input stack.")]
        public int Start
        {
            get { return setStartSlice; }
            // Same lower clamp as End: 0 or a negative value becomes slice 1.
            set
            {
                if (value < 1)
                    setStartSlice = 1;
                else
                    setStartSlice = value;
                this.Invalidate();
            }
        }

        /// <summary>
        /// UpdateIO runs here so the node has float In and Out ports from the start, matching the
        /// default iType.
        /// </summary>
        public NodeExtractSlices()
        {
            this.Name = "Extract Slices";
            this.ToolTip = "Extracts slices from a stack to create a smaller stack.";
            this.UpdateIO();
            this.NodeVersion = "0.1";
        }

        /// <summary>
        /// Drops every port and recreates In and Out with the Image4D class chosen by iType, then
        /// adds field inputs and redraws. Ports of the previous type do not survive this call.
        /// </summary>
        private void UpdateIO()
        {
            this.RemoveAllIO();
            switch (iType)
            {
                case ImageType.Mask:
                    this.AddOutput<Image4DBool>("Out");
                    this.AddInput<Image4DBool>("In");
                    break;
                case ImageType.Image:
                    this.AddOutput<Image4DFloat>("Out");
                    this.AddInput<Image4DFloat>("In");
                    break;
                case ImageType.Complex:
                    this.AddOutput<Image4DComplex>("Out");
                    this.AddInput<Image4DComplex>("In");
                    break;
            }
            this.AddFieldInputs();
            this.Redraw();
        }

        public override void Evaluate()
        {
            // Orders the two settings. The local startSlice takes the larger value and endSlice
            // the smaller, which is why the calls below pass endSlice as the start argument. For
            // Start 5 and End 2, GetSlice receives 2 and 5; for Start 3 and End 3 it receives 3
            // and 3.
            int startSlice = this.setStartSlice <= this.setEndSlice ? this.setEndSlice : this.setStartSlice;
            int endSlice = this.setEndSlice <= this.setStartSlice ? this.setEndSlice : this.setStartSlice;

            switch (this.iType)
            {
                case ImageType.Mask:
                    Image4DBool maskData = GetSlice(Inputs["In"].GetValue<Image4DBool>(), this.sliceOrient, endSlice, startSlice);
                    Outputs["Out"].SetValue(maskData);
                    break;
                case ImageType.Image:
                    Image4DFloat imageData = GetSlice(Inputs["In"].GetValue<Image4DFloat>(), this.sliceOrient, endSlice, startSlice);
                    Outputs["Out"].SetValue(imageData);
                    break;
                case ImageType.Complex:
                    Image4DComplex complexData = GetSlice(Inputs["In"].GetValue<Image4DComplex>(), this.sliceOrient, endSlice, startSlice);
                    Outputs["Out"].SetValue(complexData);
                    break;
            }
            // Outputs are flagged ready only after Out has been given the sliced image.
            this.SetAllOutputsReady();
        }

        /// <summary>
        /// Returns a copy of input holding slices startSlice to endSlice, 1-based and inclusive,
        /// along the axis normal to sliceOrient. The caller must pass startSlice no greater than
        /// endSlice, as Evaluate does, for the computed size to be positive.
        /// </summary>
        public static Image4DFloat GetSlice(Image4DFloat input, ImagePlane sliceOrient, int startSlice, int endSlice)
        {
            int SX = input.SizeX;
            int SY = input.SizeY;
            int SZ = input.SizeZ;
            int ST = input.SizeT;

            // The new sizes start equal to the input's. Only the axis normal to the plane is
            // shrunk below.
            int newSX = SX;
            int newSY = SY;
            int newSZ = SZ;

            int startX = 0;
            int startY = 0;
            int startZ = 0;

            Vector3 newOrigin = new Vector3();
            // For XY both ends are clamped to SZ. With SZ 10, start 3 and end 12, the range
            // becomes 3 to 10, newSZ is 8 and startZ is 2, so output z 0 to 7 reads input z 2 to
            // 9. If both ends exceed SZ, only the last slice is kept.
            if (sliceOrient == ImagePlane.XY)
            {

                if (endSlice > SZ)
                {
                    endSlice = SZ;
                }
                if (startSlice > SZ)
                {
                    startSlice = SZ;
                }
                newSZ = (endSlice - startSlice) + 1;
                // The origin moves to the centre of voxel (0, 0, startSlice - 1), which is the
                // first kept slice once the 1-based number is converted to a 0-based index.
                newOrigin = input.GetCenterOfVoxel(0, 0, startSlice - 1);
                startZ = startSlice - 1;
            }
            // XZ follows the same steps along y, clamped to SY.
            if (sliceOrient == ImagePlane.XZ)
            {
                if (endSlice > SY)
                {
                    endSlice = SY;
                }
                if (startSlice > SY)
                {
                    startSlice = SY;
                }
                newSY = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(0, startSlice - 1, 0);
                startY = startSlice - 1;
            }
            // YZ follows the same steps along x, clamped to SX.
            if (sliceOrient == ImagePlane.YZ)
            {
                if (endSlice > SX)
                {
                    endSlice = SX;
                }
                if (startSlice > SX)
                {
                    startSlice = SX;
                }
                newSX = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(startSlice - 1, 0, 0);
                startX = startSlice - 1;
            }

            // The output keeps the input's name, voxel sizes, orientation, metadata, time offset
            // and number of time points. Only one spatial size and the origin differ.
            Image4DFloat output = Image4DFloat.CreateEmpty(input.Name, newSX, newSY, newSZ, ST, input.VoxelSizeX, input.VoxelSizeY, input.VoxelSizeZ, newOrigin, input.Orientation, input.Metadata, input.TimeOffset);

            // x runs sequentially, and each x starts a Parallel.For over y that blocks until all
            // its rows finish. Every (x, y) pair writes its own output voxels, so parallel bodies
            // never write the same element. The returned loop result is discarded.
            for (int x = 0; x < newSX; x++)
            {
                _ = System.Threading.Tasks.Parallel.For(0, newSY, (y, state) =>
                {
                    for (int z = 0; z < newSZ; z++)
                    {
                        for (int t = 0; t < ST; t++)
                        {
                            // The output index plus the axis offset gives the input index. At most
                            // one of startX, startY and startZ is non-zero.
                            output[x, y, z, t] = input[x + startX, y + startY, z + startZ, t];
                        }
                    }
                });
            }

            return output;
        }

        /// <summary>
        /// Mask version of the float GetSlice above, with identical clamping, sizing, origin and
        /// copy steps.
        /// </summary>
        public static Image4DBool GetSlice(Image4DBool input, ImagePlane sliceOrient, int startSlice, int endSlice)
        {
            int SX = input.SizeX;
            int SY = input.SizeY;
            int SZ = input.SizeZ;
            int ST = input.SizeT;

            int newSX = SX;
            int newSY = SY;
            int newSZ = SZ;

            int startX = 0;
            int startY = 0;
            int startZ = 0;

            Vector3 newOrigin = new Vector3();
            if (sliceOrient == ImagePlane.XY)
            {

                if (endSlice > SZ)
                {
                    endSlice = SZ;
                }
                if (startSlice > SZ)
                {
                    startSlice = SZ;
                }
                newSZ = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(0, 0, startSlice - 1);
                startZ = startSlice - 1;
            }
            if (sliceOrient == ImagePlane.XZ)
            {
                if (endSlice > SY)
                {
                    endSlice = SY;
                }
                if (startSlice > SY)
                {
                    startSlice = SY;
                }
                newSY = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(0, startSlice - 1, 0);
                startY = startSlice - 1;
            }
            if (sliceOrient == ImagePlane.YZ)
            {
                if (endSlice > SX)
                {
                    endSlice = SX;
                }
                if (startSlice > SX)
                {
                    startSlice = SX;
                }
                newSX = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(startSlice - 1, 0, 0);
                startX = startSlice - 1;
            }

            Image4DBool output = Image4DBool.CreateEmpty(input.Name, newSX, newSY, newSZ, ST, input.VoxelSizeX, input.VoxelSizeY, input.VoxelSizeZ, newOrigin, input.Orientation, input.Metadata, input.TimeOffset);

            for (int x = 0; x < newSX; x++)
            {
                _ = System.Threading.Tasks.Parallel.For(0, newSY, (y, state) =>
                {
                    for (int z = 0; z < newSZ; z++)
                    {
                        for (int t = 0; t < ST; t++)
                        {
                            output[x, y, z, t] = input[x + startX, y + startY, z + startZ, t];
                        }
                    }
                });
            }

            return output;
        }

        /// <summary>
        /// Complex version of the float GetSlice above. It clamps, sizes, sets the origin and
        /// copies in the same way.
        /// </summary>
        public static Image4DComplex GetSlice(Image4DComplex input, ImagePlane sliceOrient, int startSlice, int endSlice)
        {
            int SX = input.SizeX;
            int SY = input.SizeY;
            int SZ = input.SizeZ;
            int ST = input.SizeT;

            int newSX = SX;
            int newSY = SY;
            int newSZ = SZ;

            int startX = 0;
            int startY = 0;
            int startZ = 0;

            Vector3 newOrigin = new Vector3();
            if (sliceOrient == ImagePlane.XY)
            {

                if (endSlice > SZ)
                {
                    endSlice = SZ;
                }
                if (startSlice > SZ)
                {
                    startSlice = SZ;
                }
                newSZ = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(0, 0, startSlice - 1);
                startZ = startSlice - 1;
            }
            if (sliceOrient == ImagePlane.XZ)
            {
                if (endSlice > SY)
                {
                    endSlice = SY;
                }
                if (startSlice > SY)
                {
                    startSlice = SY;
                }
                newSY = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(0, startSlice - 1, 0);
                startY = startSlice - 1;
            }
            if (sliceOrient == ImagePlane.YZ)
            {
                if (endSlice > SX)
                {
                    endSlice = SX;
                }
                if (startSlice > SX)
                {
                    startSlice = SX;
                }
                newSX = (endSlice - startSlice) + 1;
                newOrigin = input.GetCenterOfVoxel(startSlice - 1, 0, 0);
                startX = startSlice - 1;
            }

            Image4DComplex output = Image4DComplex.CreateEmpty(input.Name, newSX, newSY, newSZ, ST, input.VoxelSizeX, input.VoxelSizeY, input.VoxelSizeZ, newOrigin, input.Orientation, input.Metadata, input.TimeOffset);
            for (int x = 0; x < newSX; x++)
            {
                _ = System.Threading.Tasks.Parallel.For(0, newSY, (y, state) =>
                {
                    for (int z = 0; z < newSZ; z++)
                    {
                        for (int t = 0; t < ST; t++)
                        {
                            output[x, y, z, t] = input[x + startX, y + startY, z + startZ, t];
                        }
                    }
                });
            }

            return output;
        }
    }
}
