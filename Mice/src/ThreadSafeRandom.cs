using System;
using System.Threading;

namespace Mice
{
    /// <summary>
    /// One Random per thread, each seeded from a shared Random, so node and network threads can
    /// draw at the same time without locking and without sharing a sequence.
    /// </summary>
    internal class ThreadSafeRandom
    {
        private static readonly Random seeds = new Random();

        private readonly ThreadLocal<Random> random = new ThreadLocal<Random>(() =>
        {
            lock (seeds)
            {
                return new Random(seeds.Next());
            }
        });

        /// <summary>
        /// As Random.Next: 0 to maxValue - 1.
        /// </summary>
        public int Next(int maxValue)
        {
            return random.Value.Next(maxValue);
        }
    }
}
