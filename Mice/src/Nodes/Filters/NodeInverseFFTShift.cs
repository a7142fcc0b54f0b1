/*
 * Node built on the FFT shift base that supplies the inverse shift: one DoShift override passes
 * complex arrays to NDFFT.InverseShift_c2c, and the other passes float arrays to InverseShift_r2r.
 */
using Mice.Types;
using Rennovia.Licensing;
using MathNet.Numerics;
using System.Numerics;

namespace Mice.Nodes.Filters
{
    class NodeInverseFFTShift : AbstractNodeFFTShift
    {
        public NodeInverseFFTShift() : base()
        {
            Name = "Inverse FFT Shift";
            ToolTip = "Perform inverse FFT shift along selected dimensions.";
            NodeVersion = "1.0";
        }

        protected override void DoShift(NDFFT FT, Complex[] c)
        {
            FT.InverseShift_c2c(c);
        }

        protected override void DoShift(NDFFT FT, float[] r)
        {
            FT.InverseShift_r2r(r);
        }
    }
}
