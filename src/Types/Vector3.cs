/*
 * An immutable facility-space vector with Y as the height. It can be built from the Simio API
 * vector, and it is flattened to the ground plane by dropping Y. The two-vector * is a dot
 * product, and only the scalar-first * scales. The cross product, Rotation-based rotation and a
 * per-component tolerance equality complete it; all arithmetic returns new values.
 */
using System;

namespace TeltaLix.Types
{
    /// <summary>
    /// A point or direction in facility coordinates; Y is the height.
    /// </summary>
    public struct Vector3
    {
        public readonly double X;
        public readonly double Y;
        public readonly double Z;

        public Vector3(double x, double y, double z)
        {
            X = x;
            Y = y;
            Z = z;
        }

        /// <summary>
        /// Copies the lower-case x, y and z fields of the Simio vector one by one.
        /// </summary>
        public Vector3(SimioTypes.Vector3 vector) : this(vector.x, vector.y, vector.z)
        {
        }

        public double Magnitude => Math.Sqrt(X * X + Y * Y + Z * Z);

        public Vector3 Normalize()
        {
            // A zero vector gives 1/0 = infinity, and infinity times 0 makes every component NaN.
            return (1 / Magnitude) * this;
        }

        public Vector3 CrossProduct(Vector3 o)
        {
            // Right-handed: (1,0,0) × (0,1,0) = (0,0,1).
            return new Vector3(Y * o.Z - Z * o.Y, Z * o.X - X * o.Z, X * o.Y - Y * o.X);
        }

        public Vector2 ToVector2()
        {
            // The height Y is dropped and Z becomes the Vector2's Y, which matches Vector2's
            // ground-plane convention.
            return new Vector2(X, Z);
        }

        public Vector3 Rotate(Rotation rotation)
        {
            return rotation.Apply(this);
        }

        public static double Distance(Vector3 a, Vector3 b)
        {
            return (a - b).Magnitude;
        }

        /// <summary>
        /// Shortest distance to the segment in the X/Z plane.
        /// </summary>
        public double Distance(LineSegment segment)
        {
            // The height of this point and of both segment ends is ignored, so a point high above
            // the segment can still be at distance 0.
            return ToVector2().Distance(segment);
        }

        public bool Equals(Vector3 other, double epsilon)
        {
            // Each component is checked separately, a box rather than a sphere. With epsilon 0.1,
            // (0,0,0) equals (0.1,0.1,0.1), even though their distance is about 0.17.
            return Math.Abs(X - other.X) <= epsilon && Math.Abs(Y - other.Y) <= epsilon && Math.Abs(Z - other.Z) <= epsilon;
        }

        public static Vector3 operator +(Vector3 a, Vector3 b) => new Vector3(a.X + b.X, a.Y + b.Y, a.Z + b.Z);
        public static Vector3 operator -(Vector3 a, Vector3 b) => new Vector3(a.X - b.X, a.Y - b.Y, a.Z - b.Z);
        /// <summary>Dot product.</summary>
        public static double operator *(Vector3 a, Vector3 b) => a.X * b.X + a.Y * b.Y + a.Z * b.Z;
        /// <summary>
        /// Only the scalar-first form exists, so vector * 2 has no matching operator and needs to
        /// be written as 2 * vector.
        /// </summary>
        public static Vector3 operator *(double f, Vector3 a) => new Vector3(a.X * f, a.Y * f, a.Z * f);
        public static bool operator ==(Vector3 a, Vector3 b) => a.X == b.X && a.Y == b.Y && a.Z == b.Z;
        public static bool operator !=(Vector3 a, Vector3 b) => !(a == b);

        public override bool Equals(object obj) => obj is Vector3 other && this == other;
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397) ^ (Z.GetHashCode() * 7919);
        public override string ToString() => $"({X}, {Y}, {Z})";
    }
}
