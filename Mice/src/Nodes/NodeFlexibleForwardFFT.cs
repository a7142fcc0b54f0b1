/*
 * Supplies the forward complex-to-complex transform that the flexible FFT base class calls through
 * DoFFT; everything else comes from that base.
 */
using System.Numerics;


namespace Mice.Nodes
{
    class NodeFlexibleForwardFFT : AbstractNodeFlexibleFFT
    {
        public NodeFlexibleForwardFFT()
        {
            Name = "Forward FFT";
            ToolTip = "Calculates the forward FFT.";
            NodeVersion = "0.1";
        }

        protected override void DoFFT(NDFFT FT, Complex[] c)
        {
            FT.Forward_c2c(c);
        }
    }
}
