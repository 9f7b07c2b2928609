using System;
using SimioAPI;

namespace TeltaLix.Extensions
{
    /// <summary>
    /// Draws that agent scripts use on the run's random source.
    /// </summary>
    public static class IRandomExtensions
    {
        /// <summary>
        /// Triangular draw around the average, from average * (1 - spread) to average * (1 + spread).
        /// </summary>
        public static double GetTriangularAverage(this IRandom random, double average, double spread)
        {
            var min = average * (1 - spread);
            var max = average * (1 + spread);
            var u = random.GetUniform(0, 1);
            // The mode is the average, half way between min and max.
            return u < 0.5
                ? min + Math.Sqrt(u * (max - min) * (average - min))
                : max - Math.Sqrt((1 - u) * (max - min) * (max - average));
        }

        /// <summary>
        /// True with the given probability.
        /// </summary>
        public static bool RandomTrue(this IRandom random, double probability)
        {
            return random.GetUniform(0, 1) < probability;
        }
    }
}
