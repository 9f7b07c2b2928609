/*
 * Tolerant comparisons of doubles.
 */
using System;

namespace TeltaLix.Types.Extensions
{
    public static class DoubleExtension
    {
        public const double EPSILON = 0.0000000001;

        public static bool IsZero(this double d)
        {
            return Math.Abs(d) < EPSILON;
        }

        public static bool IsAboutEqual(this double x, double y)
        {
            // The tolerance scales with the larger magnitude: 1e6 against 1e6+1e-5 gives a
            // tolerance of 1e-4 and passes, but 0 against 1e-12 gives 1e-22 and fails.
            return x.IsAboutEqual(y, Math.Max(Math.Abs(x), Math.Abs(y)) * EPSILON);
        }

        public static bool IsAboutEqual(this double x, double y, double epsilon)
        {
            return Math.Abs((x - y)) <= epsilon;
        }
    }
}
