/*
 * Concatenates several slice or stack images along z into one stack image of the chosen kind:
 * mask, float image or complex. Changing the kind or the count rebuilds the numbered "Slice"
 * inputs and the "Stack" output through UpdateIO. Evaluate reads those inputs in order, passes
 * them to a CreateStack overload and publishes the result. Complex inputs are split into real and
 * imaginary float images, each part is stacked by the float overload, and the two stacks are
 * recombined. The first input sets the result's in-plane size, time points, position and
 * orientation, and also its slice thickness when UFC is on.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Mice.Types;

namespace Mice.Nodes
{
    /// <summary>
    /// The <c>NodeCreateStack</c> concatinates images into an image.
    /// </summary>
    internal class NodeImageCreateStack : Node
    {
        /// <summary>
        /// Selects the element type that the slice inputs and the stack output carry; both UpdateIO
        /// and Evaluate switch on it.
        /// </summary>
        protected internal enum ImageType { Mask, Image, Complex }

        /// <summary>
        /// The type of the result image.
        /// </summary>
        [DisplayName("Image Type")]
        [Category("Data")]
        [Browsable(true)]
        [Description("The type of input image.")]
        public ImageType IType
        {
            get { return iType; }
            // The inputs and output are removed and recreated with the new element type, so their
            // types always follow the selected kind.
            set
            {
                iType = value;
                Invalidate();
                UpdateIO();
            }
        }

        /// <summary>
        /// The number of input images.
        /// </summary>
        [DisplayName("Number of Images")]
        [Category("Input")]
        [Browsable(true)]
        [Description("Specifies the number of input images to create stack from.")]
        public int NumImages
        {
            get { return numImages; }
            // Values of zero or less are ignored, so at least one slice input exists; a valid
            // value recreates the inputs numbered 1 to value.
            set
            {
                if (value > 0)
                {
                    numImages = value;
                    UpdateIO();
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// The slice thickness.
        /// </summary>
        [DisplayName("Slice Thickness")]
        [Category("Slice Thickness")]
        [Browsable(true)]
        [Description("Specifies the thickness of the slices in the stack.")]
        public double SliceThickness
        {
            get { return sliceThickness; }
            // Non-positive thicknesses are ignored. The value only reaches the result when UFC is
            // false; otherwise the first input's z voxel size is used.
            set
            {
                if(value > 0)
                {
                    sliceThickness = value;
                    Invalidate();
                }
            }
        }

        /// <summary>
        /// Use the first slice thickness.
        /// </summary>
        [DisplayName("Use First Slice Thickness")]
        [Category("Slice Thickness")]
        [Browsable(true)]
        [Description("If selected, slice thickness will be set to the thickness of the first slice (input Slice 1).")]
        public bool UFC
        {
            get { return uFC; }
            // Chooses, in CreateStack, between the first input's VoxelSizeZ and SliceThickness for
            // the result's z voxel size.
            set { uFC = value; Invalidate();}
        }

        // Initializations.
        private ImageType iType = ImageType.Image;
        /// <summary>
        /// Starts at one and the setter keeps it positive, which Evaluate and CreateStack rely on
        /// because they index the first input.
        /// </summary>
        private int numImages = 1;
        private double sliceThickness;
        private bool uFC;

        /// <summary>
        /// Creates a new node.
        /// </summary>
        public NodeImageCreateStack()
        {
            Name = "Create Stack";
            ToolTip = "Creates a stack from multiple slices or image stacks.";
            Redraw();
            NodeVersion = "0.1";

            // The default thickness is 1, but UFC is switched on, so the first slice's thickness
            // is used until the user turns UFC off.
            sliceThickness = 1;
            UFC = true;
            // Builds the initial single float Slice input and Stack output, because iType starts
            // as Image.
            UpdateIO();
        }

        /// <summary>
        /// Removes all unused inputs and outputs and updates.
        /// </summary>
        private void UpdateIO()
        {
            // Everything is removed and then recreated in this order: slices 1 to NumImages, the
            // Stack output, then the field inputs. Evaluate reads slices by position, so the slice
            // inputs must stay ahead of the field inputs.
            RemoveAllIO();
            switch (IType)
            {
                case ImageType.Mask:
                    for (int i = 1; i <= NumImages; i++)
                    {
                        this.AddNumberedInput<Image4DBool>("Slice", i);
                    }
                    this.AddOutput<Image4DBool>("Stack");
                    break;
                case ImageType.Image:
                    for (int i = 1; i <= NumImages; i++)
                    {
                        this.AddNumberedInput<Image4DFloat>("Slice", i);
                    }
                    this.AddOutput<Image4DFloat>("Stack");
                    break;
                case ImageType.Complex:
                    for (int i = 1; i <= NumImages; i++)
                    {
                        this.AddNumberedInput<Image4DComplex>("Slice", i);
                    }
                    this.AddOutput<Image4DComplex>("Stack");
                    break;
                default:
                    break;
            }
            AddFieldInputs();
        }

        /// <summary>
        /// Evaluates the outputs based on the inputs.
        /// </summary>
        public override void Evaluate()
        {
            // The first NumImages inputs are fetched by position rather than by name. Their types
            // must match IType, as UpdateIO creates them.
            switch (IType)
            {
                case ImageType.Mask:
                    {
                        List<Image4DBool> images = new List<Image4DBool>();
                        for (int i = 0; i < NumImages; i++)
                        {
                            Image4DBool image = Inputs.ElementAt(i).Value.GetValue<Image4DBool>();
                            images.Add(image);
                        }
                        Outputs["Stack"].SetValue(CreateStack(images));
                        break;
                    }
                case ImageType.Image:
                    {
                        List<Image4DFloat> images = new List<Image4DFloat>();
                        for (int i = 0; i < NumImages; i++)
                        {
                            Image4DFloat image = Inputs.ElementAt(i).Value.GetValue<Image4DFloat>();
                            images.Add(image);
                        }
                        Outputs["Stack"].SetValue(CreateStack(images));
                        break;
                    }
                case ImageType.Complex:
                    {
                        // Both parts are stacked with the same layout, so the real and imaginary
                        // parts of a voxel end up at the same index before GenerateImages joins
                        // them.
                        List<Image4DFloat> real = new List<Image4DFloat>();
                        List<Image4DFloat> imaginary = new List<Image4DFloat>();
                        for (int i = 0; i < NumImages; i++)
                        {
                            real.Add(Inputs.ElementAt(i).Value.GetValue<Image4DComplex>().CloneReal());
                            imaginary.Add(Inputs.ElementAt(i).Value.GetValue<Image4DComplex>().CloneImaginary());
                        }
                        Outputs["Stack"].SetValue(NodeComplexGenerateImages.GenerateImages(CreateStack(real), CreateStack(imaginary)));
                        break;
                    }
                default:
                    break;
            }
            // Marks the outputs ready after whichever branch ran.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Creates the stack from the images.
        /// </summary>
        /// <param name="inputImages">Input images.</param>
        /// <returns>The resulting image.</returns>
        /// <exception cref="Exception"></exception>
        private Image4DFloat CreateStack(List<Image4DFloat> inputImages)
        {
            // The result's slice count is the sum of every input's SizeZ.
            int length = 0;
            for (int i = 0; i < inputImages.Count; i++)
            {
                length += inputImages[i].SizeZ;
            }

            // Every input, the first included, must be 2D size compatible with the first one;
            // otherwise an exception stops the evaluation before the result is allocated.
            foreach (var image in inputImages)
            {
                if (!image.IsSizeCompatible2D(inputImages[0]))
                {
                    throw new Exception("Matrix sizes does not match.");
                }
            }

            // SizeX, SizeY, SizeT, in-plane voxel size, position and orientation all come from the
            // first input; only the z extent and the z voxel size are set differently.
            Image4DFloat result = Image4DFloat.CreateEmpty("Stack", inputImages[0].SizeX, inputImages[0].SizeY, length, inputImages[0].SizeT, inputImages[0].VoxelSizeX, inputImages[0].VoxelSizeY, UFC ? inputImages[0].VoxelSizeZ : SliceThickness, inputImages[0].Position, inputImages[0].Orientation);
            // sliceIndex runs across all inputs, so slices are appended in input order: with
            // inputs of 3 and 2 slices, the first fills result slices 0 to 2 and the second fills
            // slices 3 and 4.
            int sliceIndex = 0;
            foreach (var image in inputImages)
            {
                // When an input has fewer time points than the first input, the missing time
                // points of its slices keep the values CreateEmpty gave them.
                for (int k = 0; k < image.SizeZ; k++)
                {
                    // Copies use the time points the input and the result (the first image's
                    // SizeT) both have.
                    for (int t = 0; t < image.SizeT && t < result.SizeT; t++)
                    {
                        for (int y = 0; y < image.SizeY; y++)
                        {
                            for (int x = 0; x < image.SizeX; x++)
                            {
                                result[x, y, sliceIndex, t] = image[x, y, k, t];
                            }
                        }
                    }
                    // Advances once per copied slice, however many time points were copied.
                    sliceIndex++;
                }
            }
            return result;
        }

        /// <summary>
        /// Creates the stack from the images.
        /// </summary>
        /// <param name="inputImages">Input images.</param>
        /// <returns>The resulting image.</returns>
        /// <exception cref="Exception"></exception>
        private Image4DBool CreateStack(List<Image4DBool> inputImages)
        {
            // Uses the same algorithm as the float overload, applied to mask images; the Mask
            // branch of Evaluate calls it.
            int length = 0;
            for (int i = 0; i < inputImages.Count; i++)
            {
                length += inputImages[i].SizeZ;
            }

            foreach (var image in inputImages)
            {
                if (!image.IsSizeCompatible2D(inputImages[0]))
                {
                    throw new Exception("Matrix sizes does not match.");
                }
            }

            Image4DBool result = Image4DBool.CreateEmpty("Stack", inputImages[0].SizeX, inputImages[0].SizeY, length, inputImages[0].SizeT, inputImages[0].VoxelSizeX, inputImages[0].VoxelSizeY, UFC ? inputImages[0].VoxelSizeZ : SliceThickness, inputImages[0].Position, inputImages[0].Orientation);
            int sliceIndex = 0;
            foreach (var image in inputImages)
            {
                for (int k = 0; k < image.SizeZ; k++)
                {
                    for (int t = 0; t < image.SizeT && t < result.SizeT; t++)
                    {
                        for (int y = 0; y < image.SizeY; y++)
                        {
                            for (int x = 0; x < image.SizeX; x++)
                            {
                                result[x, y, sliceIndex, t] = image[x, y, k, t];
                            }
                        }
                    }
                    sliceIndex++;
                }
            }
            return result;
        }
    }
}
