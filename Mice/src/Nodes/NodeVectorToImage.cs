/*
 * Reduces a 3D-vector image to a float image of the same size by computing one scalar per vector,
 * chosen by IType. The choices are the vector's norm or squared norm, the absolute value of one
 * component, the length of its projection onto a coordinate plane, or one signed component. Each
 * case loops over every vector and casts the result to float, and the finished image is published
 * on the "Image" port.
 */
using Mice.LinearAlgebra;
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    class NodeVectorToImage : Node
    {
        /// <summary>
        /// The constructor never sets this field, so it starts at the enum's zero value, Norm.
        /// </summary>
        private VectorToImageType iType;
        /// <summary>
        /// Property for which value of the vector to output in the image.
        /// </summary>
        [DisplayName("Image Value")]
        [Category("Vector To Image"), Browsable(true), Description("Select the output scalar property of the vector field.")]
        public VectorToImageType IType
        {
            get 
            {
                return iType;
            }
            set
            {
                iType = value;
                Invalidate();
            }
        }

        public NodeVectorToImage() : base()
        {
            Name = "Vector To Image";
            NodeVersion = "0.1";
            NodeType = NodeTypes.Micro;
            MicroIcon = "microRightArrowBitmap";

            AddOutput<Image4DFloat>("Image");
            AddInput<Image4DVector3>("v");
        }

        public override void Evaluate()
        {
            Image4DVector3 input = Inputs["v"].GetValue<Image4DVector3>();

            // A float image shaped like the vector input. An IType value that matches no case
            // below leaves it exactly as this call produced it.
            Image4DFloat output = Image4DFloat.CloneEmpty(input);

            switch (IType)
            {
                case VectorToImageType.Norm:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)input[i].Norm();
                    }
                    break;
                case VectorToImageType.NormSquared:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)input[i].NormSquared();
                    }
                    break;
                case VectorToImageType.NormX:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Absolute value of the x component, so (-3, 4, 12) gives 3.
                        output[i] = (float)Math.Abs(input[i][0]);
                    }
                    break;
                case VectorToImageType.NormY:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)Math.Abs(input[i][1]);
                    }
                    break;
                case VectorToImageType.NormZ:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)Math.Abs(input[i][2]);
                    }
                    break;
                case VectorToImageType.NormXY:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Length of the projection onto the xy-plane, ignoring z: (3, -4, 12)
                        // gives sqrt(9 + 16) = 5.
                        output[i] = (float)Math.Sqrt(input[i][0] * input[i][0] + input[i][1] * input[i][1]);
                    }
                    break;
                case VectorToImageType.NormXZ:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Length of the projection onto the xz-plane, ignoring y: (3, -4, 12)
                        // gives sqrt(9 + 144), about 12.37.
                        output[i] = (float)Math.Sqrt(input[i][0] * input[i][0] + input[i][2] * input[i][2]);
                    }
                    break;
                case VectorToImageType.NormYZ:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Length of the projection onto the yz-plane, ignoring x: (3, -4, 12)
                        // gives sqrt(16 + 144), about 12.65.
                        output[i] = (float)Math.Sqrt(input[i][1] * input[i][1] + input[i][2] * input[i][2]);
                    }
                    break;
                case VectorToImageType.ValueX:
                    for (int i = 0; i < input.Count; i++)
                    {
                        // Unlike NormX, the sign is kept, so (-3, 4, 12) gives -3.
                        output[i] = (float)input[i][0];
                    }
                    break;
                case VectorToImageType.ValueY:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)input[i][1];
                    }
                    break;
                case VectorToImageType.ValueZ:
                    for (int i = 0; i < input.Count; i++)
                    {
                        output[i] = (float)input[i][2];
                    }
                    break;
            }

            Outputs["Image"].SetValue(output);

            //Set all outputs as ready.
            SetAllOutputsReady();
        }

        /// <summary>
        /// Selects the scalar that Evaluate derives from each vector. Norm is listed first, so it
        /// is the default value.
        /// </summary>
        public enum VectorToImageType
        {
            Norm, 
            NormSquared,
            NormX,
            NormY,
            NormZ,
            NormXY,
            NormXZ,
            NormYZ,
            ValueX,
            ValueY,
            ValueZ,
        }
    }
}
