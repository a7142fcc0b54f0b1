using System;
using MathNet.Numerics.Distributions;
using MathNet.Numerics.Random;

namespace Mice
{
    /// <summary>
    /// Random samples for the noise and simulation nodes, drawn with MathNet's distributions from
    /// one thread-safe generator, since nodes run on several threads at once.
    /// </summary>
    public static class Mathematics
    {
        private static readonly Random random = SystemRandomSource.Default;

        /// <summary>
        /// Uniform on [0, 1).
        /// </summary>
        public static double rand()
        {
            return random.NextDouble();
        }

        /// <summary>
        /// Uniform on [0, x), as the expression nodes' help offers it.
        /// </summary>
        public static double rand(double x)
        {
            return x * random.NextDouble();
        }

        /// <summary>
        /// Exponential with the given rate.
        /// </summary>
        public static double rande(double rate)
        {
            return Exponential.Sample(random, rate);
        }

        public static double randn(double mean, double sd)
        {
            return Normal.Sample(random, mean, sd);
        }

        public static double randb(double shapeA, double shapeB)
        {
            return Beta.Sample(random, shapeA, shapeB);
        }

        /// <summary>
        /// Chi distribution (the length of a vector of deg standard normal samples).
        /// </summary>
        public static double randc(int deg)
        {
            return Chi.Sample(random, deg);
        }

        /// <summary>
        /// Note the order: rate first, then shape; the mean is shape / rate.
        /// </summary>
        public static double randg(double rate, double shape)
        {
            return Gamma.Sample(random, shape, rate);
        }

        public static double randl(double location, double scale)
        {
            return Laplace.Sample(random, location, scale);
        }

        /// <summary>
        /// mean and sd are those of the logarithm, so (0, 1) is the standard log-normal.
        /// </summary>
        public static double randln(double mean, double sd)
        {
            return LogNormal.Sample(random, mean, sd);
        }

        /// <summary>
        /// A rate of zero or below gives 0, the limit of the distribution as the rate falls to 0,
        /// so empty voxels stay empty.
        /// </summary>
        public static double randp(double lambda)
        {
            return lambda > 0 ? Poisson.Sample(random, lambda) : 0;
        }

        /// <summary>
        /// Rician: the magnitude of a signal v plus complex Gaussian noise whose real and imaginary
        /// parts have standard deviation scale.
        /// </summary>
        public static double randr(double v, double scale)
        {
            double re = v + Normal.Sample(random, 0, scale);
            double im = Normal.Sample(random, 0, scale);
            return Math.Sqrt(re * re + im * im);
        }
    }
}
