/*
 * An immutable two-component vector for the ground plane, with arithmetic operators, exact
 * equality and a distance to a point or to a LineSegment. For the segment distance, the segment's
 * 3D ends are projected onto X and Z, and the point is then measured to the clamped foot of its
 * perpendicular.
 */
using System;

namespace TeltaLix.Types
{
    /// <summary>
    /// A point or direction in the facility's ground plane: X is facility X, Y is facility Z.
    /// </summary>
    public struct Vector2
    {
        public readonly double X;
        public readonly double Y;

        public Vector2(double x, double y)
        {
            X = x;
            Y = y;
        }

        public double Magnitude => Math.Sqrt(X * X + Y * Y);

        public Vector2 Normalize()
        {
            // A zero vector has zero magnitude, so 0/0 makes both components NaN.
            return this / Magnitude;
        }

        public double DotProduct(Vector2 other)
        {
            return X * other.X + Y * other.Y;
        }

        public double Distance(Vector2 other)
        {
            return (this - other).Magnitude;
        }

        /// <summary>
        /// Shortest distance to the segment in the X/Z plane.
        /// </summary>
        public double Distance(LineSegment segment)
        {
            var a = segment.Start.ToVector2();
            var ab = segment.End.ToVector2() - a;
            var lengthSquared = ab.DotProduct(ab);
            // t is the fraction along the segment where the perpendicular from this point lands,
            // clamped to 0..1 so that points beyond an end are measured to that end. A zero-length
            // segment uses its start. For example, with segment (0,0)-(10,0) and point (15,3), t =
            // 150/100 = 1.5, clamped to 1, so the nearest point is (10,0) and the distance is √34
            // ≈ 5.83.
            var t = lengthSquared > 0 ? Math.Max(0, Math.Min(1, (this - a).DotProduct(ab) / lengthSquared)) : 0;
            return Distance(a + t * ab);
        }

        public static Vector2 operator +(Vector2 a, Vector2 b) => new Vector2(a.X + b.X, a.Y + b.Y);
        public static Vector2 operator -(Vector2 a, Vector2 b) => new Vector2(a.X - b.X, a.Y - b.Y);
        public static Vector2 operator *(Vector2 a, double f) => new Vector2(a.X * f, a.Y * f);
        public static Vector2 operator *(double f, Vector2 a) => a * f;
        public static Vector2 operator /(Vector2 a, double f) => new Vector2(a.X / f, a.Y / f);
        /// <summary>
        /// This is exact comparison with no tolerance. AgentPath compares a stored way point with
        /// its last target this way, so only an identical value matches.
        /// </summary>
        public static bool operator ==(Vector2 a, Vector2 b) => a.X == b.X && a.Y == b.Y;
        public static bool operator !=(Vector2 a, Vector2 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector2 other && this == other;
        /// <summary>
        /// The hash uses the same two components the equality operator compares. The multiplier
        /// keeps swapped X and Y from simply cancelling out.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
        public override string ToString() => $"({X}, {Y})";
    }
}
