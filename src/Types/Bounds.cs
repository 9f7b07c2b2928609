using System;

namespace TeltaLix.Types
{
    /// <summary>
    /// An axis-aligned rectangle in the ground plane (X and facility Z).
    /// </summary>
    public class Bounds
    {
        public Bounds(double minX, double minZ, double maxX, double maxZ)
        {
            MinX = minX;
            MinZ = minZ;
            MaxX = maxX;
            MaxZ = maxZ;
        }

        public double MinX { get; }
        public double MinZ { get; }
        public double MaxX { get; }
        public double MaxZ { get; }

        public bool Contains(Vector2 point)
        {
            return MinX <= point.X && point.X <= MaxX && MinZ <= point.Y && point.Y <= MaxZ;
        }

        /// <summary>
        /// Zero for a point inside.
        /// </summary>
        public double GetShortestDistance(Vector2 point)
        {
            var dx = Math.Max(Math.Max(MinX - point.X, 0), point.X - MaxX);
            var dz = Math.Max(Math.Max(MinZ - point.Y, 0), point.Y - MaxZ);
            return Math.Sqrt(dx * dx + dz * dz);
        }
    }
}
