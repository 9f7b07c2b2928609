/*
 * Stores every angle in radians. Degrees and gradians are converted when the angle is built, Atan2
 * and subtraction build new angles in radians, and Deg converts back for display or output.
 */
using System;

namespace TeltaLix.Types
{
    /// <summary>
    /// An angle, kept in radians.
    /// </summary>
    public struct Angle
    {
        private readonly double radians;

        public Angle(double value, AngleUnits unit)
        {
            switch (unit)
            {
                case AngleUnits.DEGREE:
                    // 90 degrees gives 90 * π / 180 = π/2, about 1.5708.
                    radians = value * Math.PI / 180;
                    break;
                case AngleUnits.GRADIENT:
                    // A full turn is 400 gradians, so 100 gradians is also π/2.
                    radians = value * Math.PI / 200;
                    break;
                // Radians, and any unit not listed above, keep the value unchanged.
                default:
                    radians = value;
                    break;
            }
        }

        public double Rad => radians;

        public double Deg => radians * 180 / Math.PI;

        public static Angle Atan2(double y, double x)
        {
            return new Angle(Math.Atan2(y, x), AngleUnits.RADIAN);
        }

        /// <summary>
        /// The difference is not wrapped into a range: 10° minus 350° gives −340°, not 20°.
        /// </summary>
        public static Angle operator -(Angle a, Angle b) => new Angle(a.radians - b.radians, AngleUnits.RADIAN);
    }
}
