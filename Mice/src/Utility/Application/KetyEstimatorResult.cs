/*
 * Holds one Kety fit: the solution vector x, the parameters derived from it, the fitted curve and
 * its residual against the measured curve.
 */
using Extreme.Mathematics;

namespace Mice.Utility.Application
{
    internal class KetyEstimatorResult
    {
        public Vector<double> Residual;
        public double ResidualNorm;
        public double NormalizedResidualNorm;
        public Vector<double> Ct_estimate;
        public Vector<double> x;
        public double Ktrans;
        public double ve;
        public double vp;
        public double kep;
        public KetyModel Model;
    }
}
