using System;
using System.Numerics;
using System.Threading.Tasks;
using MathNet.Numerics.IntegralTransforms;

namespace Mice.Nodes
{
    /// <summary>
    /// N-dimensional FFT and FFT shift, in place, over the chosen axes of a flat array whose first
    /// axis varies fastest (the Image4D layout x + y·Nx + z·Nx·Ny + t·Nx·Ny·Nz). Each selected axis
    /// is transformed line by line with MathNet's 1-D transform, which takes any length.
    /// </summary>
    internal class NDFFT
    {
        /// <summary>
        /// None scales neither direction, so a forward and inverse pass multiply by the number of
        /// transformed samples; Orthonormal scales both by 1/√N, so the pair returns the input.
        /// </summary>
        public enum Normalization { None, Orthonormal }

        private readonly ulong[] dims;
        private readonly bool[] axes;
        private readonly FourierOptions options;
        private readonly bool centered;

        /// <summary>
        /// With centered set, the zero frequency (and the origin of the input) sit at index n/2 of
        /// each transformed axis instead of at 0.
        /// </summary>
        public NDFFT(ulong[] dims, bool[] axesToTransform, Normalization normalization, bool centered)
        {
            this.dims = dims;
            this.axes = axesToTransform;
            this.options = normalization == Normalization.Orthonormal ? FourierOptions.Default : FourierOptions.NoScaling;
            this.centered = centered;
        }

        public void Forward_c2c(Complex[] data)
        {
            ForEachLine(data, line =>
            {
                if (centered) Shift(line, false);
                Fourier.Forward(line, options);
                if (centered) Shift(line, true);
            });
        }

        public void Backward_c2c(Complex[] data)
        {
            ForEachLine(data, line =>
            {
                if (centered) Shift(line, false);
                Fourier.Inverse(line, options);
                if (centered) Shift(line, true);
            });
        }

        /// <summary>
        /// Moves index 0 to index n/2 along each selected axis (numpy's fftshift).
        /// </summary>
        public void ForwardShift_c2c(Complex[] data)
        {
            ForEachLine(data, line => Shift(line, true));
        }

        /// <summary>
        /// Undoes ForwardShift_c2c; the two differ only for odd lengths.
        /// </summary>
        public void InverseShift_c2c(Complex[] data)
        {
            ForEachLine(data, line => Shift(line, false));
        }

        public void ForwardShift_r2r(float[] data)
        {
            ForEachLine(data, line => Shift(line, true));
        }

        public void InverseShift_r2r(float[] data)
        {
            ForEachLine(data, line => Shift(line, false));
        }

        /// <summary>
        /// Forward: out[(i + n/2) mod n] = in[i]; inverse: out[i] = in[(i + n/2) mod n].
        /// </summary>
        private static void Shift<T>(T[] line, bool forward)
        {
            int n = line.Length;
            int k = forward ? n / 2 : n - n / 2;
            if (k == 0 || k == n) return;
            T[] copy = (T[])line.Clone();
            for (int i = 0; i < n; i++)
            {
                line[(i + k) % n] = copy[i];
            }
        }

        /// <summary>
        /// For every selected axis longer than one sample, copies each line along it out of the
        /// array, lets the action change it, and writes it back.
        /// </summary>
        private void ForEachLine<T>(T[] data, Action<T[]> action)
        {
            long stride = 1;
            for (int axis = 0; axis < dims.Length; axis++)
            {
                long n = (long)dims[axis];
                if (axes[axis] && n > 1)
                {
                    long step = stride;
                    long lines = data.LongLength / n;
                    Parallel.For(0L, lines, () => new T[n], (j, state, line) =>
                    {
                        long start = j % step + (j / step) * step * n;
                        for (long i = 0; i < n; i++) line[i] = data[start + i * step];
                        action(line);
                        for (long i = 0; i < n; i++) data[start + i * step] = line[i];
                        return line;
                    }, line => { });
                }
                stride *= n;
            }
        }
    }
}
