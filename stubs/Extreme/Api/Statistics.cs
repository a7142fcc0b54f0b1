// Stand-in for the numerics library's statistics: simple linear regression, the mean, and principal component analysis (its symmetric eigendecomposition by MathNet.Numerics).
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Extreme.Mathematics;

namespace Extreme.Statistics
{
    public class Parameter
    {
        internal Parameter(double value) => Value = value;

        public double Value { get; }
    }

    /// <summary>Ordinary least squares line y = Parameters[0] + Parameters[1]*x.</summary>
    public class SimpleRegressionModel
    {
        readonly Vector<double> y, x;

        public SimpleRegressionModel(Vector<double> dependent, Vector<double> independent)
        {
            y = dependent;
            x = independent;
        }

        public IList<Parameter> Parameters { get; private set; }

        public void Compute()
        {
            double mx = Stats.Mean(x), my = Stats.Mean(y), sxy = 0, sxx = 0;
            for (int i = 0; i < x.Length; i++)
            {
                sxy += (x[i] - mx) * (y[i] - my);
                sxx += (x[i] - mx) * (x[i] - mx);
            }
            double slope = sxy / sxx;
            Parameters = new[] { new Parameter(my - slope * mx), new Parameter(slope) };
        }
    }

    public static class Stats
    {
        public static double Mean(Vector<double> values) => values.Sum() / values.Length;
    }
}

namespace Extreme.Statistics.Multivariate
{
    public enum ScalingMethod
    {
        /// <summary>The data are used as they are.</summary>
        None,
        /// <summary>Each column's mean is subtracted.</summary>
        MeanCenter,
        /// <summary>Each column is centred and divided by its standard deviation (divisor rows - 1).</summary>
        UnitVariance,
    }

    public class PrincipalComponent
    {
        internal PrincipalComponent(double eigenvalue, Vector<double> eigenvector)
        {
            Eigenvalue = eigenvalue;
            Eigenvector = eigenvector;
        }

        /// <summary>The variance along the component: an eigenvalue of the scaled data's covariance (divisor rows - 1).</summary>
        public double Eigenvalue { get; }
        /// <summary>Unit length, its largest entry positive.</summary>
        public Vector<double> Eigenvector { get; }
    }

    /// <summary>PCA of a matrix whose rows are observations and whose columns are variables; components by decreasing variance.</summary>
    public class PrincipalComponentAnalysis
    {
        readonly Matrix<double> data;
        double[] means, scales;
        double[,] vectors;
        Matrix<double> scores;

        public PrincipalComponentAnalysis(Matrix<double> data) => this.data = data;

        public ScalingMethod ScalingMethod { get; set; }
        public int MaxDegreeOfParallelism { get; set; } = -1;
        public IList<PrincipalComponent> Components { get; private set; }

        /// <summary>The scaled data in the component basis: row i, column k is observation i's score on component k.</summary>
        public Matrix<double> ScoreMatrix => scores ?? (scores = Project());

        public void Fit() => Compute();

        public void Compute()
        {
            int m = data.RowCount, n = data.ColumnCount;
            means = new double[n];
            scales = new double[n];
            var covariance = new double[n, n];
            var options = new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism };
            Parallel.For(0, n, options, a =>
            {
                double sum = 0, squares = 0;
                for (int i = 0; i < m; i++)
                    sum += data[i, a];
                means[a] = ScalingMethod == ScalingMethod.None ? 0 : sum / m;
                for (int i = 0; i < m; i++)
                    squares += (data[i, a] - means[a]) * (data[i, a] - means[a]);
                double deviation = Math.Sqrt(squares / (m - 1));
                scales[a] = ScalingMethod == ScalingMethod.UnitVariance && deviation > 0 ? deviation : 1;
            });
            Parallel.For(0, n, options, a =>
            {
                for (int b = a; b < n; b++)
                {
                    double s = 0;
                    for (int i = 0; i < m; i++)
                        s += (data[i, a] - means[a]) * (data[i, b] - means[b]);
                    covariance[a, b] = covariance[b, a] = s / (m - 1) / (scales[a] * scales[b]);
                }
            });
            var evd = MathNet.Numerics.LinearAlgebra.Matrix<double>.Build.DenseOfArray(covariance).Evd(MathNet.Numerics.LinearAlgebra.Symmetricity.Symmetric);
            vectors = new double[n, n];
            var components = new List<PrincipalComponent>();
            for (int k = 0; k < n; k++)
            {
                int e = n - 1 - k;
                int largest = evd.EigenVectors.Column(e).AbsoluteMaximumIndex();
                double sign = evd.EigenVectors[largest, e] < 0 ? -1 : 1;
                var v = Vector.Create<double>(n);
                for (int a = 0; a < n; a++)
                    v[a] = vectors[a, k] = sign * evd.EigenVectors[a, e];
                components.Add(new PrincipalComponent(evd.EigenValues[e].Real, v));
            }
            Components = components;
            scores = null;
        }

        /// <summary>The data rebuilt from the first numberOfComponents components, in the data's own units.</summary>
        public Matrix<double> GetPredictions(int numberOfComponents)
        {
            Matrix<double> s = ScoreMatrix;
            int m = data.RowCount, n = data.ColumnCount;
            var predictions = Matrix.Create<double>(m, n);
            Parallel.For(0, m, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism }, i =>
            {
                for (int a = 0; a < n; a++)
                {
                    double v = 0;
                    for (int k = 0; k < numberOfComponents; k++)
                        v += s[i, k] * vectors[a, k];
                    predictions[i, a] = means[a] + scales[a] * v;
                }
            });
            return predictions;
        }

        Matrix<double> Project()
        {
            int m = data.RowCount, n = data.ColumnCount;
            var result = Matrix.Create<double>(m, n);
            Parallel.For(0, m, new ParallelOptions { MaxDegreeOfParallelism = MaxDegreeOfParallelism }, i =>
            {
                for (int k = 0; k < n; k++)
                {
                    double v = 0;
                    for (int a = 0; a < n; a++)
                        v += (data[i, a] - means[a]) / scales[a] * vectors[a, k];
                    result[i, k] = v;
                }
            });
            return result;
        }
    }
}
