/*
 * Complex-in, complex-out node built on the flexible FFT base; its only behaviour of its own is
 * the DoFFT step, which passes the data to the NDFFT backward complex-to-complex transform.
 */
using Mice.Types;
using Rennovia.Licensing;
using MathNet.Numerics;
using System.Numerics;

namespace Mice.Nodes.Filters
{
    class NodeFlexibleInverseFFT : AbstractNodeFlexibleFFT
    {        
        public NodeFlexibleInverseFFT() : base()
        {
            Name = "Inverse FFT";
            ToolTip = "Calculates the inverse FFT.";
            NodeVersion = "0.1";

            Input = IOType.Complex;

            Output = IOType.Complex;
        }

        protected override void DoFFT(NDFFT FT, Complex[] c)
        {
            FT.Backward_c2c(c);
        }
    }
}
