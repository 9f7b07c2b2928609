using System;

namespace TeltaLix.Types
{
    /// <summary>
    /// A rotation given as a 3x3 matrix.
    /// </summary>
    public class Rotation
    {
        private readonly double[,] m;

        private Rotation(double[,] matrix)
        {
            m = matrix;
        }

        /// <summary>
        /// Rotation about the Y (height) axis.
        /// </summary>
        public static Rotation YRotation(Angle angle)
        {
            var c = Math.Cos(angle.Rad);
            var s = Math.Sin(angle.Rad);
            return new Rotation(new[,] { { c, 0, s }, { 0, 1, 0 }, { -s, 0, c } });
        }

        public Vector3 Apply(Vector3 v)
        {
            return new Vector3(
                m[0, 0] * v.X + m[0, 1] * v.Y + m[0, 2] * v.Z,
                m[1, 0] * v.X + m[1, 1] * v.Y + m[1, 2] * v.Z,
                m[2, 0] * v.X + m[2, 1] * v.Y + m[2, 2] * v.Z);
        }
    }
}
