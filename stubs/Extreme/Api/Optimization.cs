// Stand-in for the numerics library's optimizers: Levenberg-Marquardt with bounds (steps solved by Extreme's LU) and Nelder-Mead.
using System;
using Extreme.Collections;
using Extreme.Mathematics.LinearAlgebra.Implementation;

namespace Extreme.Mathematics.Optimization
{
    public enum ExtremumType
    {
        Minimum,
        Maximum,
    }

    public class SolutionTest
    {
        public double AbsoluteTolerance { get; set; } = 1e-8;
    }

    public class SolutionReport
    {
        internal SolutionReport(AlgorithmStatus status) => Status = status;

        public AlgorithmStatus Status { get; }
    }

    /// <summary>
    /// Minimizes a sum of squared residuals by Levenberg-Marquardt; each trial point is clipped to the bounds (their first
    /// entries, one per parameter). It stops when a step lowers the sum by less than 1e-10 of itself or moves the parameters
    /// by less than 1e-10 of their size, or when no step lowers the sum any more.
    /// </summary>
    public class LevenbergMarquardtOptimizer
    {
        const int MaxIterations = 500;
        static readonly DecompositionOperations<double> decomposition = new GenericCoreProvider<double>().DecompositionOperations;

        public Vector<double> UpperBounds { get; set; }
        public Vector<double> LowerBounds { get; set; }
        /// <summary>When set, a run that ends without converging throws instead of returning its last point.</summary>
        public bool ThrowExceptionOnFailure { get; set; }

        internal double[] Minimize(double[] start, int m, Action<double[], double[]> residuals, Action<double[], double[,]> jacobian)
        {
            int n = start.Length;
            double[] p = Clip(start), r = new double[m], trial = new double[m];
            var j = new double[m, n];
            residuals(p, r);
            double sse = SumOfSquares(r), lambda = 1e-3;
            bool converged = false;
            for (int iteration = 0; iteration < MaxIterations && !converged && IsFinite(sse); iteration++)
            {
                jacobian(p, j);
                // Normal equations (J'J + lambda*D) d = J'r with D the diagonal of J'J.
                var h = new double[n, n];
                var g = new double[n];
                for (int a = 0; a < n; a++)
                {
                    for (int i = 0; i < m; i++)
                        g[a] += j[i, a] * r[i];
                    for (int b = 0; b < n; b++)
                        for (int i = 0; i < m; i++)
                            h[a, b] += j[i, a] * j[i, b];
                }
                double floor = 0;
                for (int a = 0; a < n; a++)
                    floor = Math.Max(floor, h[a, a] * 1e-12);
                bool improved = false;
                for (; lambda <= 1e16 && !improved; lambda *= 10)
                {
                    double[] step = SolveDamped(h, g, lambda, floor);
                    if (step == null)
                        continue;
                    var q = new double[n];
                    for (int a = 0; a < n; a++)
                        q[a] = p[a] + step[a];
                    q = Clip(q);
                    residuals(q, trial);
                    double s = SumOfSquares(trial);
                    if (!(s < sse))
                        continue;
                    improved = true;
                    double move = 0, size = 0;
                    for (int a = 0; a < n; a++)
                    {
                        move = Math.Max(move, Math.Abs(q[a] - p[a]));
                        size = Math.Max(size, Math.Abs(p[a]));
                    }
                    converged = sse - s <= 1e-10 * sse || move <= 1e-10 * (size + 1e-10);
                    p = q;
                    sse = s;
                    Array.Copy(trial, r, m);
                    lambda /= 100;
                }
                lambda = Math.Max(lambda, 1e-12);
                converged |= !improved || sse == 0;
            }
            if (!converged && ThrowExceptionOnFailure)
                throw new ArithmeticException("The Levenberg-Marquardt iteration did not converge.");
            return p;
        }

        static double[] SolveDamped(double[,] h, double[] g, double lambda, double floor)
        {
            int n = g.Length;
            var a = new Array2D<double>(n, n);
            var b = new Array2D<double>(n, 1);
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < n; k++)
                    a[i, k] = h[i, k];
                a[i, i] += lambda * Math.Max(h[i, i], floor);
                b[i, 0] = g[i];
            }
            var pivots = new Array1D<int>(n);
            decomposition.LUDecompose(n, n, a, pivots, out int info);
            if (info != 0)
                return null;
            decomposition.LUSolve(TransposeOperation.None, n, 1, a, pivots, b, out info);
            var step = new double[n];
            for (int i = 0; i < n; i++)
                step[i] = b[i, 0];
            return step;
        }

        double[] Clip(double[] p)
        {
            var q = (double[])p.Clone();
            for (int a = 0; a < q.Length; a++)
            {
                if (LowerBounds != null && a < LowerBounds.Length)
                    q[a] = Math.Max(q[a], LowerBounds[a]);
                if (UpperBounds != null && a < UpperBounds.Length)
                    q[a] = Math.Min(q[a], UpperBounds[a]);
            }
            return q;
        }

        static double SumOfSquares(double[] r)
        {
            double s = 0;
            foreach (double v in r)
                s += v * v;
            return s;
        }

        static bool IsFinite(double v) => !double.IsNaN(v) && !double.IsInfinity(v);
    }

    /// <summary>
    /// Nelder-Mead simplex search. It has converged when the function values on the simplex differ by at most
    /// SolutionTest.AbsoluteTolerance and no vertex lies further than that tolerance (relative to the best point, when
    /// that exceeds one) from the best one in any coordinate.
    /// </summary>
    public class NelderMeadOptimizer
    {
        const int MaxIterations = 10000;

        public SolutionTest SolutionTest { get; } = new SolutionTest();
        public Func<Vector<double>, double> ObjectiveFunction { get; set; }
        public ExtremumType ExtremumType { get; set; }
        public Vector<double> InitialGuess { get; set; }
        public int Dimensions { get; set; }
        public Vector<double> Extremum { get; private set; }
        public AlgorithmStatus Status { get; private set; }
        /// <summary>The spread of the function values over the final simplex.</summary>
        public double EstimatedError { get; private set; }
        public SolutionReport SolutionReport => new SolutionReport(Status);

        public Vector<double> FindExtremum()
        {
            double sign = ExtremumType == ExtremumType.Maximum ? -1 : 1;
            double F(double[] x)
            {
                double v = sign * ObjectiveFunction(Vector.Create(x));
                return double.IsNaN(v) ? double.PositiveInfinity : v;
            }
            double[] start = InitialGuess != null ? InitialGuess.ToArray() : new double[Dimensions];
            int n = start.Length;
            var x = new double[n + 1][];
            var f = new double[n + 1];
            for (int i = 0; i <= n; i++)
            {
                x[i] = (double[])start.Clone();
                if (i > 0)
                    x[i][i - 1] += start[i - 1] != 0 ? 0.05 * start[i - 1] : 0.00025;
                f[i] = F(x[i]);
            }
            Status = AlgorithmStatus.IterationLimitExceeded;
            double tolerance = SolutionTest.AbsoluteTolerance;
            for (int iteration = 0; iteration < MaxIterations; iteration++)
            {
                Array.Sort(f, x);
                double size = 0, scale = 1;
                for (int k = 0; k < n; k++)
                {
                    scale = Math.Max(scale, Math.Abs(x[0][k]));
                    for (int i = 1; i <= n; i++)
                        size = Math.Max(size, Math.Abs(x[i][k] - x[0][k]));
                }
                if (f[n] - f[0] <= tolerance && size <= tolerance * scale)
                {
                    Status = AlgorithmStatus.Converged;
                    break;
                }
                var centroid = new double[n];
                for (int i = 0; i < n; i++)
                    for (int k = 0; k < n; k++)
                        centroid[k] += x[i][k] / n;
                double[] Toward(double t)
                {
                    var p = new double[n];
                    for (int k = 0; k < n; k++)
                        p[k] = centroid[k] + t * (x[n][k] - centroid[k]);
                    return p;
                }
                double[] reflected = Toward(-1);
                double fr = F(reflected);
                if (fr < f[0])
                {
                    double[] expanded = Toward(-2);
                    double fe = F(expanded);
                    if (fe < fr)
                        (x[n], f[n]) = (expanded, fe);
                    else
                        (x[n], f[n]) = (reflected, fr);
                }
                else if (fr < f[n - 1])
                    (x[n], f[n]) = (reflected, fr);
                else
                {
                    double[] contracted = Toward(fr < f[n] ? -0.5 : 0.5);
                    double fc = F(contracted);
                    if (fc < Math.Min(fr, f[n]))
                        (x[n], f[n]) = (contracted, fc);
                    else
                        for (int i = 1; i <= n; i++)
                        {
                            for (int k = 0; k < n; k++)
                                x[i][k] = x[0][k] + 0.5 * (x[i][k] - x[0][k]);
                            f[i] = F(x[i]);
                        }
                }
            }
            Array.Sort(f, x);
            EstimatedError = f[n] - f[0];
            Extremum = Vector.Create(x[0]);
            return Extremum;
        }
    }
}
