/*
 * Shifts a real or complex 4D image along the selected axes by handing its flat voxel array to a
 * subclass. The Input setting decides which image type the ports carry, and changing it rebuilds
 * the ports through UpdateIO. Evaluate reads the four sizes and the four per-axis flags into an
 * NDFFT descriptor and clones the input. It then calls the DoShift overload for that element type
 * and publishes the clone as the output.
 */
using Mice.Types;
using System;
using System.ComponentModel;

namespace Mice.Nodes
{
    /// <summary>
    /// Performs an n-dimensional FFT shift on the input image.
    /// </summary>
    internal abstract class AbstractNodeFFTShift : Node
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
                // UpdateIO removes and re-creates every port, so it runs only when the type
                // actually changes; setting the same value does nothing, not even Invalidate.
                if (value != input)
                {
                    input = value;
                    Invalidate();
                    UpdateIO();
                }
            }
        }
        /// <summary>
        /// Starts as Real, so the constructor creates float image ports.
        /// </summary>
        private IOType input = IOType.Real;

        [DisplayName("Shift X-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT shift operation for the X-dimension.")]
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

        [DisplayName("Shift Y-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT shift operation for the Y-dimension.")]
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

        [DisplayName("Shift Z-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT shift operation for the Z-dimension.")]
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

        [DisplayName("Shift T-dimension")]
        [Category("Configurations")]
        [Browsable(true)]
        [ReadOnly(false)]
        [Description("Perform the FFT shift operation for the T-dimension.")]
        public bool TransformT
        {
            get { return transformT; }
            set
            {
                transformT = value;
                Invalidate();
            }
        }
        /// <summary>
        /// T is off by default, so a new node shifts only X, Y and Z.
        /// </summary>
        private bool transformT = false;

        public AbstractNodeFFTShift()
        {
            UpdateIO();
        }

        private void UpdateIO()
        {
            // Every port is cleared first, so a rebuild never leaves ports of the old type; both
            // types reuse the names "Image" and "Output", which Evaluate looks up.
            RemoveAllIO();
            if (Input == IOType.Real)
            {
                AddInput<Image4DFloat>("Image");
                AddOutput<Image4DFloat>("Output");
            }

            if (Input == IOType.Complex)
            {
                AddInput<Image4DComplex>("Image");
                AddOutput<Image4DComplex>("Output");
            }

            AddFieldInputs();
        }

        /// <summary>
        /// The types of input accepted by this node.
        /// </summary>
        public enum IOType { Real, Complex }

        public override void Evaluate() //perform the n-dimensional FFT shift
        {
            // Checked before the input is read, so a node with no axis selected fails without
            // touching the image.
            if (TransformX == false && TransformY == false && TransformZ == false &&TransformT == false)
            { throw new Exception("At least one FFT dimension must be selected."); }

            // Sizes are read through the base Image4D type so the same code serves float and
            // complex inputs; the order X, Y, Z, T must match the Transform flags below.
            ulong N_x = (ulong)(Inputs["Image"].GetValue<Image4D>()).SizeX;
            ulong N_y = (ulong)Inputs["Image"].GetValue<Image4D>().SizeY;
            ulong N_z = (ulong)Inputs["Image"].GetValue<Image4D>().SizeZ;
            ulong N_t = (ulong)Inputs["Image"].GetValue<Image4D>().SizeT;
            ulong[] Basis = { N_x, N_y, N_z, N_t };

            bool[] Transform = { TransformX, TransformY, TransformZ, TransformT };
            // Normalization is fixed to None and the centered argument to true here; the
            // descriptor carries the sizes, the flags and these settings to DoShift.
            NDFFT FT = new NDFFT(Basis, Transform, NDFFT.Normalization.None, true);
                        

            if (Input == IOType.Complex)
            {
                // DoShift returns nothing, so the output is whatever it leaves in the clone's
                // array; working on a clone keeps the shift off the input image object.
                Image4DComplex c = Inputs["Image"].GetValue<Image4DComplex>().Clone();                
                DoShift(FT, c.GetArray());
                Outputs["Output"].SetValue(c);
            }
            else
            {           
                Image4DFloat f = Inputs["Image"].GetValue<Image4DFloat>().Clone();
                DoShift(FT, f.GetArray());
                Outputs["Output"].SetValue(f);
            }

            SetAllOutputsReady();
        }

        /// <summary>
        /// Subclasses implement one overload per element type; Evaluate picks the complex one for
        /// Complex input and the float one otherwise.
        /// </summary>
        protected abstract void DoShift(NDFFT FT, System.Numerics.Complex[] c);

        protected abstract void DoShift(NDFFT FT, float[] c);
    }
}
