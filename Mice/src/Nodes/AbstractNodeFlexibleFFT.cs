/*
 * Runs a subclass-supplied n-dimensional transform over a 4D image, with the element type chosen
 * separately for input and output. A real input is widened to complex with zero imaginary parts,
 * and a complex input is cloned. DoFFT then works on the flat complex array. The per-axis flags,
 * the Centered flag and the mapped normalization go into the NDFFT descriptor passed along. The
 * complex result is published as is, or reduced to its real parts when Output is Real; changing
 * Input or Output rebuilds the ports through UpdateIO.
 */
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Performs a (inverse) n-dimensional FFT on the input image.
    /// </summary>
    internal abstract class AbstractNodeFlexibleFFT : Node
    {
        [DisplayName("Input Type")]
        [Category("Input & Output")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select the type of input the node should accept. Can be real or complex images.")]
        public IOType Input
        {
            get { return input; }
            set
            {
                // Ports are rebuilt only on an actual change; assigning the same value leaves
                // ports and evaluation state alone.
                if (value != input)
                {
                    input = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        private IOType input = IOType.Real;

        [DisplayName("Output Type")]
        [Category("Input & Output")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select if imaginary part of the output should be supressed or not.")]
        public IOType Output
        {
            get { return output; }
            set
            {
                if (value != output)
                {
                    output = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        /// <summary>
        /// With these defaults a new node takes a float image and returns a complex one.
        /// </summary>
        private IOType output = IOType.Complex;

        [DisplayName("Transform X-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT operation for the X-dimension.")]
        public bool TransformX
        {
            get { return transformX; }
            set
            {
                transformX = value;
                Invalidate();
            }
        }
        private bool transformX = true;

        [DisplayName("Transform Y-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT operation for the Y-dimension.")]
        public bool TransformY
        {
            get { return transformY; }
            set
            {
                transformY = value;
                Invalidate();
            }
        }
        private bool transformY = true;

        [DisplayName("Transform Z-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT operation for the Z-dimension.")]
        public bool TransformZ
        {
            get { return transformZ; }
            set
            {
                transformZ = value;
                Invalidate();
            }
        }
        private bool transformZ = true;

        [DisplayName("Transform T-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT operation for the T-dimension.")]
        public bool TransformT
        {
            get { return transformT; }
            set
            {
                transformT = value;
                Invalidate();
            }
        }
        private bool transformT = false;

        [DisplayName("Centered FFT")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Put the zero-frequency at the image center.")]
        public bool Centered
        {
            get { return centered; }
            set
            {
                centered = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Passed straight to the NDFFT constructor as its centering argument.
        /// </summary>
        private bool centered = true;

        [DisplayName("Normalization Type")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Select how the FFT should be normalized. Can be orthonormal or none.")]
        public NormalizationType Normalization
        {
            get { return normalization; }
            set
            {
                normalization = value;
                Invalidate();
            }
        }
        /// <summary>
        /// Mapped to NDFFT.Normalization in Evaluate.
        /// </summary>
        private NormalizationType normalization = NormalizationType.Orthonormal;

        private void UpdateIO()
        {
            // Input and output ports are chosen independently, giving four possible combinations
            // under the same names "Image" and "Output".
            RemoveAllIO();
            if (Input == IOType.Real)
            {
                AddInput<Image4DFloat>("Image");               
            }

            if (Input == IOType.Complex)
            {
                AddInput<Image4DComplex>("Image");              
            }

            if (Output == IOType.Real)
            {
                AddOutput<Image4DFloat>("Output");                
            }

            if (Output == IOType.Complex)
            {
                AddOutput<Image4DComplex>("Output");                
            }

            AddFieldInputs();
        }

        /// <summary>
        /// The types of input accepted by this node.
        /// </summary>
        public enum IOType { Real, Complex }

        /// <summary>
        /// The types of FFT normalization to use.
        /// </summary>
        public enum NormalizationType { Orthonormal, None }

        public AbstractNodeFlexibleFFT()
        {
            UpdateIO();
        }

        public override void Evaluate() //perform the n-dimensional FFT
        {
            if (TransformX == false && TransformY == false && TransformZ == false && TransformT == false)
            { throw new Exception("At least one FFT dimension must be selected."); }

            // Sizes come from the base type so this works for either input type; their order X, Y,
            // Z, T must match the Transform array.
            ulong N_x = (ulong)(Inputs["Image"].GetValue<Image4D>()).SizeX;
            ulong N_y = (ulong)Inputs["Image"].GetValue<Image4D>().SizeY;
            ulong N_z = (ulong)Inputs["Image"].GetValue<Image4D>().SizeZ;
            ulong N_t = (ulong)Inputs["Image"].GetValue<Image4D>().SizeT;
            ulong[] Basis = { N_x, N_y, N_z, N_t };

            bool[] Transform = { TransformX, TransformY, TransformZ, TransformT };

            NDFFT.Normalization fftnorm;
            // Only None maps to NDFFT None; every other value becomes Orthonormal.
            if (Normalization == NormalizationType.None)
            { fftnorm = NDFFT.Normalization.None; }
            else { fftnorm = NDFFT.Normalization.Orthonormal; }

            NDFFT FT = new NDFFT(Basis, Transform, fftnorm, centered);

            Image4DComplex image;
            // Reads the field rather than the property; both hold the same value.
            if (input == IOType.Complex)
            {
                image = Inputs["Image"].GetValue<Image4DComplex>().Clone();                
            }
            else
            {
                Image4DFloat openImage = Inputs["Image"].GetValue<Image4DFloat>();

                // CloneEmpty shapes a complex image after the float one; each voxel then takes the
                // float value as real part and zero as imaginary part, e.g. 2.5 becomes (2.5, 0).
                image = Image4DComplex.CloneEmpty(openImage);
                for (int i = 0; i < image.Count; i++)
                {
                    image[i] = new System.Numerics.Complex(openImage[i], 0);
                }
            }

            // DoFFT returns nothing, so the transformed values are read back from image
            // afterwards.
            DoFFT(FT, image.GetArray());

            if (output == IOType.Complex)
            {
                Outputs["Output"].SetValue(image);
            }
            else
            {
                // Real output keeps only the real part and drops the imaginary part rather than
                // taking the magnitude: a voxel (3, 4) becomes 3, not 5.
                Image4DFloat openImage = Image4DFloat.CloneEmpty(image);
                for (int i = 0; i < image.Count; i++)
                {
                    openImage[i] = (float)image[i].Real;
                }
                Outputs["Output"].SetValue(openImage);
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Subclasses supply the transform itself; it receives the descriptor and the flat voxel
        /// array of the working image, and its result must be left in that same array.
        /// </summary>
        protected abstract void DoFFT(NDFFT FT, System.Numerics.Complex[] c);
    }
}
