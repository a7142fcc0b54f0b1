/*
 * Fills in the forward shift for the FFT shift base class, with one DoShift overload for complex
 * data and one for real float data.
 */
using System.Numerics;

namespace Mice.Nodes
{
    class NodeForwardFFTShift : AbstractNodeFFTShift
    {
        public NodeForwardFFTShift()
        {
            Name = "FFT Shift";
            ToolTip = "Perform FFT shift along selected dimensions.";
            NodeVersion = "0.1";
        }

        protected override void DoShift(NDFFT FT, Complex[] c)
        {
            FT.ForwardShift_c2c(c);
        }

        protected override void DoShift(NDFFT FT, float[] r)
        {
            FT.ForwardShift_r2r(r);
        }

    }
}
