// Stand-in for the numerics library's curves: nonlinear curves fitted by Levenberg-Marquardt with bounds, and piecewise linear curves.
using System;
using Extreme.Mathematics.Optimization;

namespace Extreme.Mathematics.Curves
{
    /// <summary>A curve y = f(x; Parameters) that NonlinearCurveFitter can fit.</summary>
    public abstract class NonlinearCurve
    {
        protected NonlinearCurve(int parameterCount) => Parameters = Vector.Create<double>(parameterCount);

        public Vector<double> Parameters { get; }

        public abstract double ValueAt(double x);
        public abstract double SlopeAt(double x);
        /// <summary>Fills derivatives[k] with the partial derivative of the value at x with respect to Parameters[k].</summary>
        public abstract void FillPartialDerivatives(double x, DenseVector<double> derivatives);
    }

    /// <summary>Least squares fit of Curve to (XValues, YValues), starting from the curve's parameters, which receive the result.</summary>
    public class NonlinearCurveFitter
    {
        public NonlinearCurve Curve { get; set; }
        public Vector<double> XValues { get; set; }
        public Vector<double> YValues { get; set; }
        /// <summary>Weights of the squared residuals; null weighs all alike.</summary>
        public Vector<double> WeightVector { get; set; }
        public LevenbergMarquardtOptimizer Optimizer { get; } = new LevenbergMarquardtOptimizer();
        public Vector<double> BestFitParameters { get; private set; }
        /// <summary>YValues minus the fitted curve.</summary>
        public Vector<double> Residuals { get; private set; }

        public Vector<double> Fit()
        {
            int m = XValues.Length, n = Curve.Parameters.Length;
            var derivatives = (DenseVector<double>)Vector.Create<double>(n);
            void Use(double[] p)
            {
                for (int k = 0; k < n; k++)
                    Curve.Parameters[k] = p[k];
            }
            double Weight(int i) => WeightVector == null ? 1 : Math.Sqrt(WeightVector[i]);
            void Residual(double[] p, double[] r)
            {
                Use(p);
                for (int i = 0; i < m; i++)
                    r[i] = Weight(i) * (YValues[i] - Curve.ValueAt(XValues[i]));
            }
            void Jacobian(double[] p, double[,] j)
            {
                Use(p);
                for (int i = 0; i < m; i++)
                {
                    Curve.FillPartialDerivatives(XValues[i], derivatives);
                    for (int k = 0; k < n; k++)
                        j[i, k] = Weight(i) * derivatives[k];
                }
            }
            double[] best = Optimizer.Minimize(Curve.Parameters.ToArray(), m, Residual, Jacobian);
            Use(best);
            BestFitParameters = Vector.Create(best);
            var residuals = new double[m];
            for (int i = 0; i < m; i++)
                residuals[i] = YValues[i] - Curve.ValueAt(XValues[i]);
            Residuals = residuals;
            return BestFitParameters;
        }
    }

    /// <summary>Straight segments through the points (x ascending); outside them the end segments continue.</summary>
    public class PiecewiseLinearCurve
    {
        readonly double[] x, y;

        public PiecewiseLinearCurve(Vector<double> xValues, Vector<double> yValues)
        {
            if (xValues.Length != yValues.Length || xValues.Length < 2)
                throw new ArgumentException("At least two points with as many x as y values are needed.");
            x = xValues.ToArray();
            y = yValues.ToArray();
        }

        public double ValueAt(double t)
        {
            int i = Array.BinarySearch(x, t);
            if (i >= 0)
                return y[i];
            i = Math.Min(Math.Max(~i, 1), x.Length - 1);
            return y[i - 1] + (y[i] - y[i - 1]) * (t - x[i - 1]) / (x[i] - x[i - 1]);
        }
    }
}
